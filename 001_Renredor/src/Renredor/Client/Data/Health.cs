/*
 * Holds current and maximum health as integers; the constructor copies both without checking that
 * current stays within maximum.
 */
using UnityEngine;

namespace Renredor.Client.Data
{
    public class Health
    {
        public int CurrentHealth { get; set; }
        public int MaxHealth { get; set; }

        public Health(int CurrentHealth, int MaxHealth)
        {
            this.CurrentHealth = CurrentHealth;
            this.MaxHealth = MaxHealth;
        }
    }
}
