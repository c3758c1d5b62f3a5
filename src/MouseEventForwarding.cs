/*
 * Exposes Unity's mouse callbacks for this object's collider as public Action fields, so other
 * components can subscribe without their own MonoBehaviour.
 */
using System;
using UnityEngine;

public class MouseEventForwarding : MonoBehaviour {
    /// <summary>
    /// Subscribe with +=; assigning with = drops the no-op, and a null field would throw when its
    /// callback fires.
    /// </summary>
    public Action MouseDown;
    public Action MouseDrag;
    public Action MouseEnter;
    public Action MouseOver;
    public Action MouseExit;
    public Action MouseUp;

    /// <summary>
    /// The no-op subscribers let the callbacks invoke without null checks.
    /// </summary>
    void Awake() {
        MouseDown += EmptyHandler;
        MouseDrag += EmptyHandler;
        MouseEnter += EmptyHandler;
        MouseOver += EmptyHandler;
        MouseExit += EmptyHandler;
        MouseUp += EmptyHandler;
    }

    private void EmptyHandler(){
    }

    void OnMouseDown() {
        MouseDown();
    }

    void OnMouseDrag() {
        MouseDrag();
    }

    void OnMouseEnter() {
        MouseEnter();
    }

    void OnMouseOver() {
        MouseOver();
    }

    void OnMouseExit() {
        MouseExit();
    }

    void OnMouseUp() {
        MouseUp();
    }
}
