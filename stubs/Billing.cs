// Stand-in for the app store's purchase service (in-app purchases), which can't be had here. A
// pack button in the store asks it to buy that pack. It answers unpaid: it prints that the pack
// was not paid and calls nothing. Only a test's own call may make it answer paid.
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>On a pack button: Buy asks for the product; OnPaid is what a completed purchase calls.</summary>
public class Billing : MonoBehaviour
{
    /// <summary>Set by a test's own call only (internal: no start, setting, command or file reaches it).</summary>
    internal static bool AnswerPaid;

    public string Product;
    public UnityEvent OnPaid = new UnityEvent();

    public void Buy()
    {
        Console.WriteLine("billing: " + Product + (AnswerPaid ? " paid" : " not paid"));
        if (AnswerPaid) OnPaid.Invoke();
    }
}
