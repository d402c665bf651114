// Stand-in for Unity's Animator: an int parameter XId set to n > 0 plays state Xn for one clip of
// 1 s, then IdleRelaxed; a clip ending while DieId > 0 goes to Die1, which stays. Floats are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string _name;
        public float length => Animator.ClipLength;
        public bool IsName(string name) => name == _name;
    }

    public class Animator : Behaviour
    {
        internal const float ClipLength = 1f;
        const string Idle = "IdleRelaxed", Die = "Die1";

        Dictionary<string, int> _ints = new Dictionary<string, int>();
        Dictionary<string, float> _floats = new Dictionary<string, float>();
        string _state = Idle;
        float _since;

        /// <summary>Ends the current clip if its second is over (exact, since parameters change only through the setters).</summary>
        void Advance()
        {
            if (_state == Idle || _state == Die || Time.time < _since + ClipLength - 1e-4f) return;
            _state = GetInteger("DieId") > 0 ? Die : Idle;
            _since += ClipLength;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            return new AnimatorStateInfo { _name = _state };
        }

        public int GetInteger(string name) => _ints.TryGetValue(name, out int v) ? v : 0;
        public void SetInteger(string name, int value)
        {
            Advance();
            int old = GetInteger(name);
            _ints[name] = value;
            if (value > 0 && value != old && name.EndsWith("Id"))
            {
                _state = name.Substring(0, name.Length - 2) + value;
                _since = Time.time;
            }
        }

        public float GetFloat(string name) => _floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetFloat(string name, float value) => _floats[name] = value;
    }
}
