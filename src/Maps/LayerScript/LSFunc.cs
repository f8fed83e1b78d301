/*
 * Holds one layer-script function: its name, its command list, and a table of its labels that
 * point at command positions.
 */
using System;
using System.Collections.Generic;

namespace RalsaFen.Maps.LayerScript {
    public class LSFunc {
        public string Name;
        public List<LSCommand> Commands;
        public Dictionary<string, LabelInfo> Labels;
        public LSFunc(string name) {
            Name = name;
            Commands = new List<LSCommand>();
            Labels = new Dictionary<string, LabelInfo>();
        }

        /// <summary>
        /// Returns a warning text when the label name was already used, and null otherwise. Either
        /// way, the newer label replaces the older one.
        /// </summary>
        public string AddLabel(LSCmdLabel label, string scriptName) {
            string warning = null;

            if (Labels.TryGetValue(label.LabelName, out LabelInfo existing)) {
                warning = "Duplicate label '" + label.LabelName + "' in func '" + Name + "', previous label was defined on line " + existing.Label.Token.Line.ToStringInvariant();
            }

            // The index is found by searching Commands, so the label must already be in Commands
            // when this is called; otherwise the index is -1.
            Labels[label.LabelName] = new LabelInfo(Commands.IndexOf(label), label);
            return warning;
        }

        public readonly struct LabelInfo {
            public readonly int CmdIndex;
            public readonly LSCmdLabel Label;
            public LabelInfo(int cmdIndex, LSCmdLabel label) {
                CmdIndex = cmdIndex;
                Label = label;
            }
        }
    }
}
