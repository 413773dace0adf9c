/*
 * Moves its object straight toward a target at moveSpeed units per second and, once within 1 unit,
 * runs the arrival callback and destroys itself. StartTrip must be called first; otherwise the
 * target is the origin and arrival only logs an error.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MapSpirit : MonoBehaviour
{
    private Vector3 target;

    public float moveSpeed;

    private OnArrival arrivalAction;

    public void StartTrip(Vector3 goal, OnArrival action)
    {
        target = goal;
        arrivalAction = action;
    }

    private void Update()
    {
        Vector3 displacement = target - transform.position;
        if (displacement.sqrMagnitude > 1)
        {
            transform.position += displacement.normalized * (Time.deltaTime * moveSpeed);
        }
        else
        {
            if(arrivalAction != null) arrivalAction();
            else Debug.LogError("No arrival action for spirit");
            Destroy(gameObject);
        }
    }

    public delegate void OnArrival();
}
