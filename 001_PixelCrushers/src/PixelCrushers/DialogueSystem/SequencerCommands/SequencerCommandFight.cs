/*
 * Sequencer command that takes its first parameter, or null if absent, as a zoom name, asks the
 * LevelManager to enter the arena, then stops at once.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
    {
    public class SequencerCommandFight : SequencerCommand
    {

        public void Start()
        {
            string zoomName = GetParameter(0, null);
            Singleton<GameManager>.Instance.LevelManager.EnterArena(zoomName);
            Stop();
        }

        public void Update()
        {

        }

        public void OnDestroy()
        {

        }
    }
}
