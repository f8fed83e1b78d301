/*
 * EntityPool<T> recycles entities of one type. A canonical prototype is cloned to fill a stack of
 * free instances, and Get pops or clones one, resets its listed fields and runs the constructor on
 * it again. Return pushes an entity back up to a cap, and Clear trims the stack and refills it to
 * MinCount. PooledEntityTypeAttribute carries a per-class MinCount, which is 32 when none is
 * given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Franca;

namespace RalsaFen.Entities
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class PooledEntityTypeAttribute : Attribute
    {
        public readonly int MinCount;

        public PooledEntityTypeAttribute(int minCount = 32)
        {
            MinCount = minCount;
        }
    }
    
    public class EntityPool<T> : EntityPool where T : Entity
    {
        public T Canonical { get; private set; }

        Stack<T> freelist;
        object[] constructorArgs;

        public EntityPool(int minCount, Entity canonical, ConstructorInfo[] constructors, List<FieldInfo> fields)
            : base(minCount, canonical, constructors, fields)
        {
            T canonT = (T)canonical;

            // A null canonical passes the cast and is rejected here; a canonical of the wrong type
            // already fails the cast with InvalidCastException.
            if (canonT == null)
            {
                throw new ArgumentNullException("canonical");
            }

            Canonical = canonT;

            freelist = new Stack<T>(MinCount * SoftMaxEntityCountMultiplier);
        }

        public override void Populate()
        {
            if (freelist.Count < MinCount && MinCount > 0)
            {
                // Only the shortfall is added: with MinCount 16 and 5 free entities, eleven clones
                // are pushed.
                int target = MinCount - freelist.Count;

                for (int i = 0; i < target; i++)
                {
                    freelist.Push((T)Canonical.Clone());
                }
            }
        }

        public override Entity Get(JVal data, Vector2 pos)
        {
            T e;

            if (freelist.Count > 0)
            {
                e = freelist.Pop();
            }
            else
            {
                e = (T)Canonical.Clone();
            }

            foreach (var field in Fields)
            {
                // Setting null on a value-type field through reflection writes the type's default
                // value. Lists and dictionaries are emptied in place so their allocation is kept.
                // Other collections are set to null, and references that are not collections are
                // left as they were.
                if (field.FieldType._IsValueType())
                {
                    field.SetValue(e, null);
                }
                else
                {
                    bool done = false;

                    object val = field.GetValue(e);

                    if (val is ICollection)
                    {
                        var list = val as IList;

                        if (list != null)
                        {
                            list.Clear();
                            done = true;
                        }

                        IDictionary dictionary = val as IDictionary;

                        if (dictionary != null)
                        {
                            dictionary.Clear();
                            done = true;
                        }

                        if (!done)
                        {
                            Console.WriteLine("Didn't manage to clear collection for field '" + field.Name + "' in type '" + field.DeclaringType.Name + "' in EntityPool<" + typeof(T).Name + ">");
                            field.SetValue(e, null);
                        }
                    }
                }
            }

            // The argument array is allocated once and reused, and only the data slot changes per
            // call. The id and position stay 0 and Vector2.Zero until InitPos places the entity.
            constructorArgs = constructorArgs ?? new object[] { 0, JVal.Null, Vector2.Zero };
            constructorArgs[1] = data;

            // The constructor runs again on the existing object instead of allocating a new one.
            // Pooled is set after it, so the flag is true whatever the constructor assigned.
            Constructor.Invoke(e, constructorArgs);
            e.Pooled = true;
            e.InitPos(pos);

            return e;
        }

        public override void Return(Entity entity)
        {
            if (entity == null)
            {
                return;
            }

            if (!entity.Pooled)
            {
                return;
            }

            if (!typeof(T).IsAssignableFrom(entity.GetType()))
            {
                throw new InvalidCastException("Invalid Entity of type '" + entity.GetType().Name + "' " +
                    "in EntityPool<" + typeof(T).Name + ">.Return");
            }

            // Entities that arrive once the stack holds twice its initial capacity are dropped
            // instead of stored.
            if (freelist.Count < MinCount * SoftMaxEntityCountMultiplier * 2)
            {
                freelist.Push((T)entity);
            }
        }

        public override void Clear()
        {
            if (this.freelist == null)
            {
                return;
            }

            int limit = this.MinCount * SoftMaxEntityCountMultiplier;

            while (this.freelist.Count > limit)
            {
                this.freelist.Pop();
            }

            Populate();
        }
    }
}
