/*
 * Labels a scenario class with its story id and custom location id; Inherited = false means each
 * subclass must declare its own.
 */
using System;

namespace MELLAFEN
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ScenarioAttribute : Attribute
    {
        public string StoryId { get; private set; }
        public string CustomLocationId { get; private set; }

        public ScenarioAttribute(string storyId, string customLocationId)
        {
            StoryId = storyId;
            CustomLocationId = customLocationId;
        }
    }
}
