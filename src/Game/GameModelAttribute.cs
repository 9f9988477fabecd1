/*
 * Marks a class, but not its subclasses, with the list of scope names given to the constructor.
 */
using System;

namespace Game
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class GameModelAttribute : Attribute
    {
        public GameModelAttribute(params string[] scopeNames) => ScopeNames = scopeNames;
        public string[] ScopeNames { get; }
    }
}
