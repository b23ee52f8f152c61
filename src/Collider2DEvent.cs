/*
 * A UnityEvent carrying a Collider2D, as a concrete class Unity can serialize.
 */
using UnityEngine;
using UnityEngine.Events;

public class Collider2DEvent : UnityEvent<Collider2D> { }
