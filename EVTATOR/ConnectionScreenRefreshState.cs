/*
 * Remembers the last set of values shown on the connection screen, so the screen is refreshed only
 * when something changed. Observe compares and stores in a single step and returns true on any
 * difference. Invalidate makes the next Observe return true even when nothing differs.
 */
using System;
using Unity.Entities;
using EVTATOR.UI;
using UnityEngine;

namespace EVTATOR {
    /// <summary>
    /// Being a mutable struct, it has to be kept in a field and called in place, because a copy
    /// would record observations that the original never sees.
    /// </summary>
    internal struct ConnectionScreenRefreshState {
        private bool initialized;
        private ConnectionScreenState state;
        private UiTextKey statusKey;
        private ConnectionStatusStage statusStage;
        private object[] statusArguments;
        private byte team;
        private string submittedGroupKey;
        private bool canCancel, canJoinAnyTeam, canRetryAdmission;
        private bool canReconnect, canChangeTeam;
        private uint viewRevision;

        public bool Observe(ConnectionScreenState nextState, UiTextKey nextStatusKey,
            ConnectionStatusStage nextStatusStage, object[] nextStatusArguments,
            byte nextTeam, string nextSubmittedGroupKey, bool nextCanCancel,
            bool nextCanJoinAnyTeam, bool nextCanRetryAdmission, bool nextCanReconnect,
            bool nextCanChangeTeam, uint nextViewRevision) {
            // statusArguments is compared by reference, so a new array with equal contents counts
            // as a change, while editing the same array in place does not. The group key is
            // compared ordinally, and two nulls count as equal.
            if (initialized && state == nextState && statusKey == nextStatusKey &&
                statusStage == nextStatusStage && statusArguments == nextStatusArguments && team == nextTeam &&
                string.Equals(submittedGroupKey, nextSubmittedGroupKey, StringComparison.Ordinal) &&
                canCancel == nextCanCancel && canJoinAnyTeam == nextCanJoinAnyTeam &&
                canRetryAdmission == nextCanRetryAdmission && canReconnect == nextCanReconnect &&
                canChangeTeam == nextCanChangeTeam && viewRevision == nextViewRevision) return false;
            initialized = true; state = nextState; statusKey = nextStatusKey;
            statusStage = nextStatusStage; statusArguments = nextStatusArguments; team = nextTeam;
            submittedGroupKey = nextSubmittedGroupKey;
            canCancel = nextCanCancel; canJoinAnyTeam = nextCanJoinAnyTeam;
            canRetryAdmission = nextCanRetryAdmission; canReconnect = nextCanReconnect;
            canChangeTeam = nextCanChangeTeam; viewRevision = nextViewRevision; return true;
        }

        public void Invalidate() { initialized = false; }
    }
}
