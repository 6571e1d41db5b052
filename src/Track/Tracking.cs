/*
 * Reports analytics events. With no analytics service here, each event is written to the log as
 * "[Tracking] <action>" plus its label.
 */
using UnityEngine;

namespace TCG.Track
{
    public class Tracking : MonoBehaviourSingleton<Tracking>
    {
        public void TrackEvent(EventIDs id)
        {
            TrackEvent(new EventBuilder(id));
        }

        /// <summary>
        /// The value becomes part of the action, e.g. TutorialAbilityN with 3 is
        /// "TutorialAbilityN_3".
        /// </summary>
        public void TrackEvent(EventIDs id, object value)
        {
            TrackEvent(new EventBuilder(id).FormatAction(value));
        }

        public void TrackEvent(EventBuilder builder)
        {
            Debug.Log("[Tracking] " + builder.Action + (string.IsNullOrEmpty(builder.Label) ? string.Empty : " (" + builder.Label + ")"));
        }
    }
}
