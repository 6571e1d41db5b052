/*
 * A tween track whose start and end values have the same type.
 */
using UnityEngine;

namespace Tweening
{
    public abstract class TweenerTrack<TComponent, TProperty> : TweenerTrack<TComponent, TProperty, TProperty>
        where TComponent : Object
    {
    }
}
