/*
 * Creates scenario components, each on its own new GameObject, and resolves them through the
 * injected State; the constructor also registers itself as the activator LoadFromJSON uses for
 * BaseScenario.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class ScenarioFactory
    {
        [InjectState]
        private readonly State _state;


        public ScenarioFactory()
        {
            // The node argument is ignored; only the requested type decides what gets created.
            LoadFromJSON.AddCustomActivator(
                typeof(BaseScenario),
                (t, n) => { return Create(t); }
            );
        }

        public BaseScenario Create<T>() where T : BaseScenario
        {
            var scenario = new GameObject($"Scenario_{typeof(T)}").AddComponent<T>();
            _state.Resolve(scenario);
            return scenario;
        }
        
        private BaseScenario Create(Type type)
        {
            var scenario = new GameObject($"Scenario_{type.Name}").AddComponent(type) as BaseScenario;
            _state.Resolve(scenario);
            return scenario; 
        }
    }
}
