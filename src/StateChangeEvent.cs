/*
 * A UnityEvent carrying the new GameplayStates value, which BallController listens to.
 */
using UnityEngine;
using UnityEngine.Events;

public class StateChangeEvent :UnityEvent<GameplayStates> {
}
