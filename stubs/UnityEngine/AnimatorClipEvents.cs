// Plain stand-in for the animation events on the clips of an Animator's controller (Unity's AnimationEvent), which
// the Animator stand-in has no clips for: a scene adds one per clip event. When the trigger that starts the clip
// is set on the Animator of this object, the trigger is taken and, the clip's length later, the named function is
// called on every script of the object with its int argument, or with none when it takes none, as Unity calls an
// animation event.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimatorClipEvents : MonoBehaviour
    {
        private class ClipEvent
        {
            public int Trigger;
            public string Function;
            public int Argument;
            public float ClipLength;
        }

        private readonly List<ClipEvent> _events = new List<ClipEvent>();

        public void Add(string trigger, string function, int argument, float clipLength)
        {
            _events.Add(new ClipEvent { Trigger = Animator.StringToHash(trigger), Function = function, Argument = argument, ClipLength = clipLength });
        }

        private void Update()
        {
            var animator = GetComponent<Animator>();
            foreach (ClipEvent clipEvent in _events)
            {
                if (animator.GetBool(clipEvent.Trigger))
                {
                    animator.ResetTrigger(clipEvent.Trigger);
                    StartCoroutine(Call(clipEvent));
                }
            }
        }

        private IEnumerator Call(ClipEvent clipEvent)
        {
            yield return new WaitForSeconds(clipEvent.ClipLength);
            foreach (Component component in gameObject.ComponentList.ToArray())
            {
                if (component is MonoBehaviour)
                {
                    bool takesArgument = Messages.Find(component.GetType(), clipEvent.Function, 1) != null;
                    Messages.Send(component, clipEvent.Function, takesArgument ? new object[] { clipEvent.Argument } : new object[0]);
                }
            }
        }
    }
}
