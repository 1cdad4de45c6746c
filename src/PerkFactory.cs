/*
 * Builds a Perk from a PerkRecord, initializing it with the Difficulty currently held in the
 * injected State.
 */
using System;
using Random = System.Random;


namespace MELLAFEN
{
    [RegisterInState]
    public class PerkFactory
    {
        [InjectState]
        private readonly State _state;
        
        public Perk CreatePerk(PerkRecord perkRecord)
        {
            var perk = new Perk();
            var difficulty = _state.Get<Difficulty>();
            perk.Initialize(perkRecord, difficulty);
            return perk;
        }
    }
}
