// Replacement for the Transitions library (WinForms property animations), which cannot be had here.
// A transition moves int properties of its targets to their destinations over the transition type's time,
// on a WinForms timer, then raises TransitionCompletedEvent.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace Transitions
{
	public interface ITransitionType
	{
		int Duration { get; }

		/// <summary>
		/// The share of the way covered (0 to 1) after the given share of the time (0 to 1).
		/// </summary>
		double GetProgress(double elapsed);
	}

	/// <summary>
	/// Starts at rest and speeds up evenly until the end.
	/// </summary>
	public class TransitionType_Acceleration : ITransitionType
	{
		public TransitionType_Acceleration(int transitionTime)
		{
			this.Duration = transitionTime;
		}

		public int Duration { get; private set; }

		public double GetProgress(double elapsed)
		{
			return elapsed * elapsed;
		}
	}

	public class Transition
	{
		public class Args : EventArgs
		{
		}

		private class Animated
		{
			public object Target;
			public PropertyInfo Property;
			public int Start;
			public int Destination;
		}

		private readonly ITransitionType _type;
		private readonly List<Animated> _properties = new List<Animated>();
		private readonly Stopwatch _stopwatch = new Stopwatch();
		private readonly Timer _timer = new Timer { Interval = 15 };

		public event EventHandler<Args> TransitionCompletedEvent;

		public Transition(ITransitionType transitionType)
		{
			this._type = transitionType;
			this._timer.Tick += this.OnTick;
		}

		public void add(object target, string strPropertyName, int destinationValue)
		{
			this._properties.Add(new Animated { Target = target, Property = target.GetType().GetProperty(strPropertyName), Destination = destinationValue });
		}

		public void run()
		{
			foreach (Animated animated in this._properties)
			{
				animated.Start = (int)animated.Property.GetValue(animated.Target, null);
			}
			this._stopwatch.Start();
			this._timer.Start();
		}

		private void OnTick(object sender, EventArgs e)
		{
			double elapsed = Math.Min(1.0, this._stopwatch.ElapsedMilliseconds / (double)Math.Max(1, this._type.Duration));
			double progress = this._type.GetProgress(elapsed);
			foreach (Animated animated in this._properties)
			{
				int value = animated.Start + (int)Math.Round((animated.Destination - animated.Start) * progress);
				animated.Property.SetValue(animated.Target, value, null);
			}
			if (elapsed >= 1.0)
			{
				this._timer.Stop();
				this._timer.Dispose();
				this.TransitionCompletedEvent?.Invoke(this, new Args());
			}
		}
	}
}
