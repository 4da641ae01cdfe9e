/*
 * Keeps one ContextState per Context and routes selection and added-record operations to it. A
 * tick fixed at construction travels with the world. States for the frame's contexts are created
 * up front, and any other context gets its state on first access. Record-based methods find their
 * state through the record's Context.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer {
  public class TaskWorld {
    readonly uint tick;

    public TaskWorld(Frame frame)
        : this(frame, Startup.NextSequenceId) {
    }

    Dictionary<Context, ContextState> states = new Dictionary<Context, ContextState>();

    public TaskWorld(Frame frame, uint tick) {
      // A null frame leaves the map empty; states are then created on demand by GetState.
      if (frame != null) LoadContexts(frame);
      this.tick = tick;
    }

    internal void LoadContexts(Frame frame) {
      foreach (Context context in frame.ContextList) GetState(context);
    }

    internal ContextData GetSelectedRecord(Context context) {
      return GetState(context).SelectedRecord;
    }

    internal ExpressionEvaluator GetSelection(Context context) {
      return ExpressionEvaluator.Create(context, GetSelectedRecord(context), this);
    }

    internal void ClearSelection(Context context) {
      GetState(context).Select(null);
    }

    internal void SelectRecord(Context context, ContextData record) {
      GetState(context).Select(record);
    }

    /// <summary>
    /// Assigns the property directly rather than going through Select as SelectRecord does.
    /// </summary>
    internal void SetSelectedRecord(ContextData record) {
      GetState(record.Context).SelectedRecord = record;
    }

    internal void AddRecord(ContextData record, bool select) {
      ContextState state = GetState(record.Context);
      // The record is always stored as the added record; it becomes the selection only when select
      // is true.
      state.AddedRecord = record;
      if (select) state.Select(record);
    }

    public ContextState GetState(Context context) {
      ContextState state;
      // GetState never returns null; a first lookup creates and stores a state, so even reads add
      // entries.
      if (!states.TryGetValue(context, out state)) {
        state = new ContextState(context);
        states[context] = state;
      }
      return state;
    }

    internal ContextData[] GetSelectedRecords(Context context) {
      ContextData record = GetSelectedRecord(context);
      // The result has one element when a record is selected and is empty otherwise.
      if (record != null) return new ContextData[] { record };
      return new ContextData[0];
    }

    internal uint Tick {
      get { return tick; }
    }
  }
}
