using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZenvaVex.Forms
{
    /// <summary>
    /// The state of a path wizard: the ids of the buttons pressed, one per level (their OR is the
    /// Route), and the values entered along the way, each kept with the step that entered it so
    /// that stepping back also forgets what that step entered.
    /// </summary>
    internal class PathWizardSession : IPathWizardSession
    {
        private readonly List<uint> _route = new List<uint>();
        private readonly List<(uint ButtonId, Enum Key, object Value)> _input = new List<(uint, Enum, object)>();

        public uint Route => _route.Aggregate(0u, (route, id) => route | id);

        public void AddToRoute(uint buttonId) => _route.Add(buttonId);

        public void WithdrawOneStep()
        {
            if (_route.Count == 0) return;
            uint step = _route[_route.Count - 1];
            _route.RemoveAt(_route.Count - 1);
            // Input entered on the step now left (given with the id of its button) is forgotten.
            _input.RemoveAll(input => input.ButtonId == step && !_route.Contains(step));
        }

        public void AddUserInput(uint buttonId, Enum key, object value) => _input.Add((buttonId, key, value));

        /// <summary>Replaces every value stored under key by this one (kept with the current step).</summary>
        public void ChangeUserInput(Enum key, object value)
        {
            _input.RemoveAll(input => Equals(input.Key, key));
            _input.Add((_route.LastOrDefault(), key, value));
        }

        public bool ContainsKey(Enum key) => _input.Any(input => Equals(input.Key, key));

        public IEnumerable GetAllValues(Enum key) => _input.Where(input => Equals(input.Key, key)).Select(input => input.Value).ToList();

        public ICollection<TType> GetAllValuesTyped<TType>(Enum key) => GetAllValues(key).Cast<TType>().ToList();

        public TType GetTypedValue<TType>(Enum key)
        {
            if (!ContainsKey(key))
                throw new KeyNotFoundException("The wizard session holds no value for " + key + ".");
            return (TType)_input.Last(input => Equals(input.Key, key)).Value;
        }

        public TType GetTypedValue<TType>(Enum key, TType defaultValue) => ContainsKey(key) ? GetTypedValue<TType>(key) : defaultValue;

        private uint Level(int level) => _route.Count >= level ? _route[level - 1] : 0u;

        public uint Level1 => Level(1);
        public uint Level2 => Level(2);
        public uint Level3 => Level(3);
        public uint Level4 => Level(4);
        public uint Level5 => Level(5);
        public uint Level6 => Level(6);
        public uint Level7 => Level(7);
        public uint Level8 => Level(8);
    }
}
