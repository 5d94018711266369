using System;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// Menu name and description of a tutorial action class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TutorialActionAttribute : Attribute
    {
        public readonly string Name;
        public readonly string Description;

        public TutorialActionAttribute(string _name, string _description)
        {
            Name = _name;
            Description = _description;
        }
    }
}
