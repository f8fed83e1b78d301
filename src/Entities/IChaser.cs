/*
 * Describes a chase group: whether this member is the captain, and the types of its subordinates.
 */
using System;
using System.Collections.Generic;

namespace RalsaFen.Entities;

public interface IChaser
{
    bool IsCaptain { get; }
    List<Type> Subordinates { get; }
}
