using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SwapVisibilityHelper
{
    // instance id of non visible behaviors
    // per "layer of shutdown"
    // usually, we shutdown a root object
    // but that wouldn't allow us to do
    // two set of behaviors for the same root object
    // which is what we want now.
    IDictionary<int,byte> nonVisibleMem;
    // toggle style switch
    //  toggle back and forth one layer
    // all behaviors in layers after, are shutdown
    bool visible;
    public SwapVisibilityHelper(bool startVisible)
    {
        nonVisibleMem = new Dictionary<int,byte>();
        visible = startVisible;
    }

    /// <summary>
    /// Hiding clears the memory first, so behaviours disabled before this hide are recorded fresh;
    /// a behaviour still remembered from an older hide would throw on the duplicate Add below.
    /// </summary>
    public void setVisible(Transform target, bool visible)
    {
        // A repeated call with the same state does nothing, so hiding twice keeps the memory of the
        // first hide and never records the behaviours this helper itself disabled as hidden on purpose.
        if (this.visible == visible)
            return;
        // we may change our holded layer
        // while no other layer is not visible.
        if(!visible)
            nonVisibleMem.Clear();

        this.visible = visible;
        setVisibleRecurisveMemorizing(target, visible);
    }

    /// <summary>
    /// Children are handled before their parent, depth first, so the whole subtree is switched
    /// before the root changes.
    /// </summary>
    void setVisibleRecurisveMemorizing(Transform target, bool visible)
    {
        for (int i=0;i<target.childCount;i++)
        {
            setVisibleRecurisveMemorizing(target.GetChild(i), visible);
        }
        // we do this after
        // because they tend to be on the upper of rendering stack, child components
        setTargetVisibleMemorizing(target,visible);
    }

    void setTargetVisibleMemorizing(Transform target, bool visible)
    {
        var sr = target.GetComponent<SpriteRenderer>();
        enableDisableMemorizingBehavior(sr, visible);
        var can = target.GetComponent<Canvas>();
        enableDisableMemorizingBehavior(can, visible);
        var uiBehaviours = target.GetComponents<UIBehaviour>();
        for(int _i=0;_i<uiBehaviours.Length;++_i)
            enableDisableMemorizingBehavior(uiBehaviours[_i], visible);
    }
    /// <summary>
    /// On hide, a behaviour that is already disabled is remembered by instance id and left alone;
    /// on show, remembered ids stay disabled, so things hidden on purpose stay hidden.
    /// </summary>
    void enableDisableMemorizingBehavior(Behaviour behavior,bool visible)
    {
        if (behavior==null)
            return;
        if (visible)
        {
            if (nonVisibleMem.ContainsKey(behavior.GetInstanceID()))
                return;
            behavior.enabled = true;
        }
        else
        {
            if (behavior.enabled == false)
            {
                // Add throws on a duplicate id, which relies on the Clear in setVisible running
                // before each hide pass.
                nonVisibleMem.Add(behavior.GetInstanceID(), 0);
            }
            else
            {
                behavior.enabled = false;
            }
        }
    }
    /// <summary>
    /// Same rule as the Behaviour overload; SpriteRenderer is a Renderer, not a Behaviour, so it
    /// needs its own overload.
    /// </summary>
    void enableDisableMemorizingBehavior(Renderer renderer, bool visible)
    {
        if (renderer == null)
            return;
        if (visible)
        {
            if (nonVisibleMem.ContainsKey(renderer.GetInstanceID()))
            {
                return;
            }
            renderer.enabled = true;
        }
        else
        {
            if (renderer.enabled == false)
            {
                nonVisibleMem.Add(renderer.GetInstanceID(), 0);
            }
            else
            {
                renderer.enabled = false;
            }
        }
    }
    /*
     * these may not be generic
     * hacky...
     */
    public static void setVisibleRecursive(Transform target, bool visible)
    {
        if (target == null)
            return;
        for (int i = 0; i < target.childCount; i++)
        {
            setVisibleRecursive(target.GetChild(i), visible);
        }
        setTargetVisible(target, visible);
    }
    static void setTargetVisible(Transform target, bool visible)
    {
        var sr = target.GetComponent<SpriteRenderer>();
        if (sr!=null)
        {
            sr.enabled = visible;
            // A transform with a SpriteRenderer returns early, so its Canvas and UI behaviours are
            // left untouched.
            return ;
        }
        var can = target.GetComponent<Canvas>();
        if (can != null)
        {
            can.enabled = visible;
            
        }
        var uiBehaviours = target.GetComponents<UIBehaviour>();
        for (int _i = 0; _i < uiBehaviours.Length; ++_i)
        {
            // ContentSizeFitter is never toggled by this variant.
            if(uiBehaviours[_i] is ContentSizeFitter)
                continue;
            uiBehaviours[_i].enabled = visible;
        }
    }

}
