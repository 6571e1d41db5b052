/*
 * Null-safe event raising: firing an event or callback that has no handlers does nothing.
 * EventTools holds the plain static calls (EventTools.Fire(evt, arg), or Fire(evt, arg) with
 * "using static"); EventToolsExtensions the same calls as extensions (evt.Fire(arg)).
 */
using System;

namespace TCG.Utilities
{
    public static class EventTools
    {
        public static void Fire(Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        public static void Fire<T>(Action<T> action, T argument)
        {
            if (action != null)
            {
                action(argument);
            }
        }

        public static void Fire<T1, T2>(Action<T1, T2> action, T1 argument1, T2 argument2)
        {
            if (action != null)
            {
                action(argument1, argument2);
            }
        }
    }

    public static class EventToolsExtensions
    {
        public static void Fire(this Action action)
        {
            EventTools.Fire(action);
        }

        public static void Fire<T>(this Action<T> action, T argument)
        {
            EventTools.Fire(action, argument);
        }

        public static void Fire<T1, T2>(this Action<T1, T2> action, T1 argument1, T2 argument2)
        {
            EventTools.Fire(action, argument1, argument2);
        }
    }
}
