/*
 * Attaches an extra value to any object through a ConditionalWeakTable; Get on an unset object
 * returns default(Value).
 */
using System.Runtime.CompilerServices;

namespace ObvoNix.Util {
	class AdditionalParameter<Key, Value> where Key : class {
		public void Set(Key target, Value v) {
			state.GetOrCreateValue(target).v = v;
		}

		public Value Get(Key target) {
			return state.GetOrCreateValue(target).v;
		}

		private ConditionalWeakTable<Key, Parameter> state = new ConditionalWeakTable<Key, Parameter>();
		class Parameter {
			public Value v;
		}
	}
}
