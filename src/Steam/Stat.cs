/*
 * A named game statistic. The non-generic base lets SteamStats check membership across its int and
 * float stat lists, and Stat<T> holds the current value, starting at the type's default.
 */
namespace RalsaFen.Steam
{
    public abstract class Stat
    {
        public readonly string Name;

        public Stat(string name)
        {
            this.Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Stat<T> : Stat where T : struct
    {
        public T Value;

        public Stat(string name) : base(name)
        {
            this.Value = default;
        }

        public override string ToString()
        {
            return $"{this.Name}: {this.Value}";
        }
    }
}
