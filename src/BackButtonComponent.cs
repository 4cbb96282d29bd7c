/*
 * Routes back-button presses through two phases. TriggerBackButtonPressed asks the current handler
 * to run BeforeBackButtonEffect. The current handler is the top of a stack of pushed handlers, or
 * RootBackButtonComponent when the stack is empty. A later call to ProccedBackButtonEffect then
 * applies the effect, giving priority to a one-shot unique handler. While the popup flag is set,
 * presses reach no handler at all.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BackButtonComponent : Singleton<BackButtonComponent>
{
    /// <summary>
    /// While true, TriggerBackButtonPressed returns before notifying any handler.
    /// </summary>
    private bool _isPopupOpened = false;

    private Stack<IBackButtonApplicable> _stackBackButtonApplicable = new Stack<IBackButtonApplicable>();

    public IBackButtonApplicable RootBackButtonComponent;
    public IBackButtonApplicable _uniqueBackButtonApplicable;
    
    void Start()
    {
        Debug.Log("[Debug] BackButtonComponent Initialized");
    }

    public void SetPopupOpened(bool opened)
    {
        _isPopupOpened = opened;
    }

    public void SetUniqueBackButtonApplicable(IBackButtonApplicable backButtonApplicable)
    {
        // Only one unique handler may be held at a time; a second call is logged and ignored
        // rather than replacing the first.
        if (_uniqueBackButtonApplicable != null)
        {
            Debug.LogError("UniqueBackButton is already set.");
            return;
        }
        
        _uniqueBackButtonApplicable = backButtonApplicable;
    }

    public void ClearUniqueBackButtonApplicable()
    {
        Debug.Log("BackButtonComponent - ClearUniqueBackButtonApplicable()");
        _uniqueBackButtonApplicable = null;
    }

    public bool HasUniqueBackButton()
    {
        return _uniqueBackButtonApplicable != null;
    }

    //If you push backButton to Stack, they are applied later on reverse order
    public void Push(IBackButtonApplicable backButtonApplicableInstance)
    {
        Debug.Log("[Debug] BackButtonComponent Push");
        
        _stackBackButtonApplicable.Push(backButtonApplicableInstance);
    }

    /// <summary>
    /// Stack.Pop throws InvalidOperationException on an empty stack, so each call must match an
    /// earlier Push.
    /// </summary>
    public void Pop()
    {
        Debug.Log("[Debug] BackButtonComponent Pop");
        
        _stackBackButtonApplicable.Pop();
    }

    public void TriggerBackButtonPressed()
    {
        Debug.Log("[Debug] BackButtonComponent TriggerBackButtonPressed : _isPopupOpened - " + _isPopupOpened);
        
        if (_isPopupOpened)
        {
            return;
        }

        // RootBackButtonComponent must be assigned before a press arrives with an empty stack.
        if (_stackBackButtonApplicable.Count == 0)
        {
            RootBackButtonComponent.BeforeBackButtonEffect();
        }
        else
        {
            // Peek rather than Pop, so the same handler is still on top when
            // ProccedBackButtonEffect pops and applies it.
            IBackButtonApplicable backButtonApplicable = _stackBackButtonApplicable.Peek();
            
            backButtonApplicable.BeforeBackButtonEffect();
        }
    }

    public void ProccedBackButtonEffect()
    {
        Debug.Log("[Debug] BackButtonComponent ProccedBackButtonEffect");
        
        // The unique handler wins over both the stack and the root, though the trigger phase never
        // consults it; it is cleared after one use and the stack is left untouched.
        if (_uniqueBackButtonApplicable != null)
        {
            Debug.Log("BackButtonComponent ProccedBackButtonEffect - UniqueBackButton Works");
            _uniqueBackButtonApplicable.ApplyBackButtonEffect();
            ClearUniqueBackButtonApplicable();
        }
        else if (_stackBackButtonApplicable.Count == 0)
        {
            Debug.Log("[Debug] RootBackButtonComponent ApplyBackButtonEffect");
            RootBackButtonComponent.ApplyBackButtonEffect();
        }
        else
        {
            Debug.Log("[Debug] SubBackButtonComponent ApplyBackButtonEffect");
            // Example: after Push(A) then Push(B), the first apply pops and runs B, the second
            // runs A, and a third falls back to the root.
            IBackButtonApplicable backButtonApplicable = _stackBackButtonApplicable.Pop();
            backButtonApplicable.ApplyBackButtonEffect();
        }
    }
}
