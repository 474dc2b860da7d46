/*
 * Holds current and maximum mana as integers, copied as given by the constructor with no range
 * check.
 */
using UnityEngine;

namespace Renredor.Client.Data
{
    public class Mana
    {
        public int CurrentMana { get; set; }
        public int MaxMana { get; set; }

        public Mana(int CurrentMana, int MaxMana)
        {
            this.CurrentMana = CurrentMana;
            this.MaxMana = MaxMana;
        }
    }
}
