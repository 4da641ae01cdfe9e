using System.Collections.Generic;
using System;
using System.Windows.Forms;
namespace TalroRix.Contexer
{
	internal class AffectDispatcher
	{
		private List<IAffectTarget> affects;
		public AffectDispatcher()
		{
		}
		internal void AddAffect(IAffectTarget affect)
		{
			if (affect == null)
			{
				return;
			}
			if (affects == null)
			{
				affects = new List<IAffectTarget>();
			}
			else if (affects.Contains(affect))
			{
				return;
			}
			affects.Add(affect);
		}
		internal bool HasAffectOfType(Type type)
		{
			if (affects == null)
			{
				return false;
			}
			foreach (IAffectTarget affect in affects)
			{
				if (type.IsAssignableFrom(affect.GetType()))
				{
					return true;
				}
			}
			return false;
		}
		internal void RemoveAffect<T>() where T : IAffectTarget
		{
			RemoveAffect(typeof(T));
		}
		internal void RemoveAffect(Type type)
		{
			if (affects == null)
			{
				return;
			}
			for (int index = 0; index < affects.Count; index++)
			{
				if (type == null)
				{
					affects.RemoveAt(index);
					index--;
				}
				else if (type.IsAssignableFrom(affects[index].GetType()))
				{
					affects.RemoveAt(index);
					return;
				}
			}
		}
		internal void RemoveAffect(IAffectTarget affect)
		{
			if (affects == null)
			{
				return;
			}
			for (int index = 0; index < affects.Count; index++)
			{
				if ((object)affects[index] == (object)affect)
				{
					affects.RemoveAt(index);
					return;
				}
			}
		}
		internal void NotifyAdded(ContextData data)
		{
			AddedForwarder forwarder = new AddedForwarder();
			forwarder.Data = data;
			if (affects == null)
			{
				return;
			}
			ForEachAffect<ContextSyncBase>(new Action<IAffectTarget>(forwarder.ForwardAdded));
		}
		internal void NotifyChanged(ContextData data)
		{
			ChangedForwarder forwarder = new ChangedForwarder();
			forwarder.Data = data;
			if (affects == null)
			{
				return;
			}
			ForEachAffect<ContextSyncBase>(new Action<IAffectTarget>(forwarder.ForwardChanged));
		}
		internal void NotifyRefresh(ContextData data)
		{
			RefreshForwarder forwarder = new RefreshForwarder();
			forwarder.Data = data;
			if (affects == null)
			{
				return;
			}
			ForEachAffect<IAffectRefreshListener>(new Action<IAffectTarget>(forwarder.ForwardRefresh));
		}
		internal void ForEachAffect<T>(Action<IAffectTarget> callback) where T : IAffectTarget
		{
			TypedCallbackHolder<T> holder = new TypedCallbackHolder<T>();
			holder.Callback = callback;
			if (affects == null)
			{
				return;
			}
			IAffectTarget[] snapshot = affects.ToArray();
			for (int index = 0; index < snapshot.Length; index++)
			{
				TypedCallbackInvoker<T> invoker = new TypedCallbackInvoker<T>();
				invoker.Holder = holder;
				invoker.Target = snapshot[index];
				if ((object)invoker.Target is T)
				{
					IUiInvoker uiInvoker = (object)invoker.Target as IUiInvoker;
					if (uiInvoker != null)
					{
						uiInvoker.InvokeOnUi(new MethodInvoker(invoker.InvokeCallback));
					}
					else
					{
						invoker.Holder.Callback(invoker.Target);
					}
				}
			}
		}

		private sealed class AddedForwarder
		{
			public ContextData Data;
			public AddedForwarder()
			{
			}
			internal void ForwardAdded(IAffectTarget target)
			{
				((object)target as ContextSyncBase).AffectAdded(Data);
			}
		}

		private sealed class ChangedForwarder
		{
			public ContextData Data;
			public ChangedForwarder()
			{
			}
			internal void ForwardChanged(IAffectTarget target)
			{
				((object)target as ContextSyncBase).AffectChanged(Data);
			}
		}

		private sealed class RefreshForwarder
		{
			public ContextData Data;
			public RefreshForwarder()
			{
			}
			internal void ForwardRefresh(IAffectTarget target)
			{
				((object)target as IAffectRefreshListener).AffectRefresh(Data);
			}
		}

		private sealed class TypedCallbackHolder<T> where T : IAffectTarget
		{
			public Action<IAffectTarget> Callback;
			public TypedCallbackHolder()
			{
			}
		}

		private sealed class TypedCallbackInvoker<T> where T : IAffectTarget
		{
			public IAffectTarget Target;
			public TypedCallbackHolder<T> Holder;
			public TypedCallbackInvoker()
			{
			}
			internal void InvokeCallback()
			{
				Holder.Callback(Target);
			}
		}
	}
}
