/*
 * Owns one creature's saved list of effects, assigns each added effect an id and wires its
 * dependencies through EffectFactory. On each action point it runs the effects, fires Tick, then
 * removes every effect that is not endless and has Duration at or below zero. Adding either merges
 * into an existing effect of the same runtime type or appends and announces the new one. Removal
 * keeps visual states, OnRemoved and EffectRemoved in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public class EffectsController : IEnumerable<BaseEffect>, IEffectGetter, IAfterLoad
    {
        [Save]
        public List<BaseEffect> Effects { get; private set; } = new List<BaseEffect>();
        [Save]
        private int _effectIdCounter = 1;
        
        /// <summary>
        /// The no-op defaults let the events be invoked without null checks; ClearDependencies
        /// restores them, dropping every subscriber.
        /// </summary>
        public event Action<BaseEffect> EffectCreated = _ => { };
        public event Action<BaseEffect> EffectRemoved = _ => { };
        public event Action Tick = () => { };
        private Creature _creature;

        public void OnAfterLoad()
        {
            foreach (var effect in Effects)
            {
                Singleton<EffectFactory>.Instance.GrabDependencies(effect);
                // Saved ids are kept; the creature passed is whatever _creature holds now, and
                // Initialize(Creature) sets it on each effect.
                effect.Initialize(this, _creature, effect.ID);
            }
        }
        
        public void Initialize(Creature creature)
        {
            _creature = creature;
            foreach (var effect in Effects)
            {
                Singleton<EffectFactory>.Instance.GrabDependencies(effect);
                effect.SetCreature(creature);
            }
        }

        public void ClearDependencies()
        {
            EffectCreated = _ => { };
            EffectRemoved = _ => { };
            Tick = () => { };
            _creature = null;

            foreach (var effect in Effects)
            {
                effect.ClearDependencies();
                effect.SetCreature(null);
            }
        }
        
        public void PropagateAction(PlayerActionHappened actionHappened)
        {
            for (int i = 0; i < this.Effects.Count; i++)
            {
                Effects[i].PropagateAction(actionHappened);
            }
        }
        
        public void RefreshVisualState()
        {
            foreach (var effect in Effects)
            {
                if (effect is IEffectWithVisualState stateEffect)
                {
                    // Re-adds the visual state of each effect that has one; it does not remove
                    // states first.
                    _creature.Creature3dView.AddVisualState(stateEffect.CreatureVisualState);
                }
            }
        }

        public void Clear()
        {
            // Drops the effects without OnRemoved, EffectRemoved or visual-state removal.
            Effects.Clear();
        }

        public void Add(BaseEffect effect, bool merge = true)
        {
            Singleton<EffectFactory>.Instance.GrabDependencies(effect);
            // The id is used up before merging, so an effect merged away still advances the
            // counter.
            effect.Initialize(this, _creature, ++_effectIdCounter);

            if (merge)
            {
                foreach (var existing in Effects)
                {
                    // Types must match exactly, and only the first match receives the merge. The
                    // merged effect gets no OnAdded, visual state or EffectCreated.
                    if (existing.GetType() == effect.GetType())
                    {
                        existing.Merge(effect);
                        return;
                    }
                }
            }

            Effects.Add(effect);
            effect.OnAdded();

            if (effect is IEffectWithVisualState stateEffect)
            {
                _creature.Creature3dView.AddVisualState(stateEffect.CreatureVisualState);
            }
            
            EffectCreated(effect);
        }
        
        public void ProcessActionPoint()
        {
            void ProcessEffects(List<BaseEffect> effects)
            {
                foreach (var effect in effects)
                {
                    // Effects removed by an earlier effect during this pass are skipped.
                    if (Effects.Contains(effect))
                    {
                        effect.ProcessActionPoint();
                    }
                }
            }

            var originalEffects = CollectionPool<List<BaseEffect>, BaseEffect>.Get();
            var newEffects = CollectionPool<List<BaseEffect>, BaseEffect>.Get();

            originalEffects.AddRange(Effects);
            ProcessEffects(originalEffects);

            // Effects added during the first pass get one run in a second pass; effects added
            // during that second pass wait until the next action point.
            foreach (var effect in Effects)
            {
                if (!originalEffects.Contains(effect))
                {
                    newEffects.Add(effect);
                }
            }
            ProcessEffects(newEffects);

            Tick();

            originalEffects.Clear();
            // The removal pass iterates a copy because RemoveEffect changes Effects.
            originalEffects.AddRange(Effects);
            foreach (var effect in originalEffects)
            {
                if (Effects.Contains(effect) && !effect.Endless && effect.Duration <= 0)
                {
                    RemoveEffect(effect);
                }
            }

            CollectionPool<List<BaseEffect>, BaseEffect>.Release(originalEffects);
            CollectionPool<List<BaseEffect>, BaseEffect>.Release(newEffects);
        }

        public void RemoveAllEffects<T>() where T : BaseEffect
        {
            // Going backwards keeps indices of unvisited effects valid as entries are removed.
            for (var i = Effects.Count - 1; i >= 0; i--)
            {
                var effect = Effects[i];
                if (effect is T)
                {
                    RemoveEffect(effect);
                }
            }
        }
        
        public void Remove(BaseEffect effect)
        {
            foreach (var e in Effects)
            {
                if (e == effect)
                {
                    RemoveEffect(e);
                    // Returning right after the removal avoids continuing a foreach over the
                    // changed list.
                    return;
                }
            }
        }
        
        public void Remove(int id)
        {
            foreach (var e in Effects)
            {
                if (e.ID == id)
                {
                    RemoveEffect(e);
                    return;
                }
            }
        }
        
        public bool HasAnyEffect<T>() where T : BaseEffect
        {
            foreach (var effect in Effects)
            {
                if(effect is T)
                    return true;
            }

            return false;
        }
        
        public int Count<T>() where T : BaseEffect
        {
            var count = 0;
            foreach (var effect in Effects)
            {
                if(effect is T)
                    count++;
            }
            
            return count;
        }
        
        public T First<T>() where T : BaseEffect
        {
            foreach (var effect in Effects)
            {
                if (effect is T targetEffect)
                    return targetEffect;
            }

            return null;
        }

        public T First<T>(int id) where T : BaseEffect
        {
            // Null when no effect has the id or when the effect with that id is not a T.
            if (First(id) is T effect)
                return effect;
            
            return null;
        }
        
        public BaseEffect First(int id)
        {
            foreach (var effect in Effects)
            {
                if (effect.ID == id)
                    return effect;
            }

            return null;
        }
        
        public float SumEffectsValue<T>(Func<T,float> valueSelector) where T : BaseEffect
        {
            var sum = 0f;
            
            foreach (var effect in Effects)
            {
                if (effect is T targetEffect)
                    sum += valueSelector(targetEffect);
            }

            return sum;
        }
        
        public IEnumerator<BaseEffect> GetEnumerator()
        {
            var currentIndex = 0;
            // Count is read on every step, so effects appended during enumeration are visited and
            // no modification exception is thrown. A removal during enumeration shifts later
            // entries and can skip one.
            while (currentIndex < Effects.Count)
                yield return Effects[currentIndex++];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void RemoveEffect(BaseEffect effect)
        {
            if (effect is IEffectWithVisualState stateEffect)
            {
                _creature.Creature3dView.RemoveVisualState(stateEffect.CreatureVisualState);
            }
            
            // The effect is out of the list before OnRemoved runs, so its OnRemoved no longer
            // finds it among the creature's effects.
            Effects.Remove(effect);
            effect.OnRemoved();
            EffectRemoved(effect);
        }
    }
}
