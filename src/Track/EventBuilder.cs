/*
 * Builds one analytics event: its id, an action (the id's name, followed by the formatted
 * arguments, e.g. "TutorialAbilityN_3") and an optional label.
 */
using System;

namespace TCG.Track
{
    public class EventBuilder
    {
        public EventBuilder(EventIDs id)
        {
            Id = id;
            Action = id.ToString();
        }

        public EventIDs Id { get; private set; }

        public string Action { get; private set; }

        public string Label { get; private set; }

        public EventBuilder FormatAction(params object[] args)
        {
            Action = Id + Join(args);
            return this;
        }

        public EventBuilder FormatLabel(params object[] args)
        {
            Label = Join(args).TrimStart('_');
            return this;
        }

        private static string Join(object[] args)
        {
            string joined = string.Empty;
            foreach (object arg in args ?? new object[0])
            {
                joined += "_" + Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture);
            }
            return joined;
        }
    }
}
