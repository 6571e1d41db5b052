/*
 * Generic base for tween tracks. It holds the serialized component, a flag for taking the start
 * from the component's current value, and the start and end values. SetToValue swaps the end value
 * at runtime.
 */
using UnityEngine;

namespace Tweening
{
    public abstract class TweenerTrack<TComponent, TFromProperty, TToProperty> : TweenerTrackBase
        where TComponent : Object
    {
        [SerializeField] protected TComponent _component;

        [SerializeField] protected bool _dynamicFrom;

        [SerializeField] protected TFromProperty _from;

        [SerializeField] protected TToProperty _to;

        public void SetToValue(TToProperty value)
        {
            _to = value;
        }
    }
}
