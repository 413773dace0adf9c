using System;
using UnityEngine;

/// <summary>
/// Reports each creature its trigger touches; the creature that fired it decides what a hit does.
/// </summary>
public class BeastProjectile : MonoBehaviour
{
    public event EventHandler<Beast> OnHitBeast;

    private void OnTriggerEnter2D(Collider2D other)
    {
        Beast beast = other.GetComponent<Beast>();
        if (beast != null) OnHitBeast?.Invoke(this, beast);
    }
}
