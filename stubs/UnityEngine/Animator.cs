// Stands in for UnityEngine.Animator: holds its parameters and the state last played; nothing moves.
using System.Collections.Generic;

namespace UnityEngine {
    public class Animator : Behaviour {
        public Dictionary<string, int> integers = new Dictionary<string, int>();
        public string playingState;

        public void SetInteger(string name, int value) {
            integers[name] = value;
        }

        public void Play(string stateName) {
            playingState = stateName;
        }
    }
}
