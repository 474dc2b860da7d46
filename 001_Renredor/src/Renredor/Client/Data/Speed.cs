/*
 * Wraps a single float speed value, set by the constructor and changeable afterwards.
 */
using UnityEngine;

namespace Renredor.Client.Data
{
    public class Speed
    {
        public float CurrentSpeed { get; set; }

        public Speed(float currentSpeed)
        {
            this.CurrentSpeed = currentSpeed;
        }
    }
}
