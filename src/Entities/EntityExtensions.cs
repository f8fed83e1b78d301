/*
 * Two small entity helpers: one appends reflected fields to a list, creating the list when it is
 * null, and one reports whether an entity is a Player whose IsPlayer flag is set.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Maps;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities
{
    public static class EntityExtensions
    {
        public static List<FieldInfo> Add(this List<FieldInfo> fieldList, FieldInfo[] fields)
        {
            fieldList = fieldList ?? new List<FieldInfo>();
            if (fields == null)
                return fieldList;

            fields.AddTo(fieldList);
            return fieldList;
        }

        public static bool IsPlayer(this Entity ent)
        {
            // A null entity or any non-Player entity gives false.
            var player = ent as Player;
            if (player == null)
                return false;
            return player.IsPlayer;
        }
    }
}
