/*
 * Runs a goal seek: it repeatedly writes a guess into the Target cell and reads the Source cell
 * until Source comes within tolerance of the goal, the solver stops proposing a new usable target,
 * or the iteration cap is reached. GoalSeeker owns the cell reads and writes and the iteration
 * count. The nested BracketSolver keeps the search history and turns each (target, source) sample
 * into the next target. Solve drives the whole search in one call, with the workbook set forced to
 * automatic calculation. TryStep advances one step at a time and gives up once Stop was called,
 * the sheet is disposed, or the context's version no longer matches the one captured at
 * construction.
 */
using System;
using System.Runtime.CompilerServices;

class GoalSeeker
{
	protected Worksheet2.CellArea Source;
	private double goalValue;
	private double sourceValue;
	private double targetValue;
	protected Worksheet2.CellArea Target;
	private GoalSeeker.BracketSolver solver;
	private long calcVersion;
	private Worksheet2 worksheet;
	private WorkbookContext context;
	private int iteration;
	private int maxIterations;
	private double tolerance;
	private bool converged;
	private bool stopped;

	[SpecialName]
	internal double SourceValue2()
	{
		return this.sourceValue;
	}

	[SpecialName]
	internal bool IsStopped()
	{
		return this.stopped;
	}

	[SpecialName]
	internal int RemainingIterations()
	{
		return this.maxIterations - this.iteration;
	}

	[SpecialName]
	internal bool IsConverged()
	{
		return this.converged;
	}

	[SpecialName]
	internal double TargetValue2()
	{
		return this.targetValue;
	}

	/// <summary>
	/// Reads the same field as SourceValue2: the last value read from Source, or NaN if that value
	/// was not a number.
	/// </summary>
	[SpecialName]
	internal double CurrentValue()
	{
		return this.sourceValue;
	}

	/// <summary>
	/// Returns the goal passed to the constructor, not a starting cell value.
	/// </summary>
	[SpecialName]
	internal double StartValue2()
	{
		return this.goalValue;
	}

	[SpecialName]
	internal Worksheet2 Sheet()
	{
		return this.worksheet;
	}

	[SpecialName]
	internal WorkbookContext CalcContext()
	{
		return this.context;
	}

	internal GoalSeeker(SpreadsheetGear.IRange source, double goal, SpreadsheetGear.IRange target, GoalSeeker.BracketSolver solver)
	{
		this.Source = (Worksheet2.CellArea)source;
		this.goalValue = goal;
		this.Target = (Worksheet2.CellArea)target;
		// Each write to Target counts as one iteration, so at most 200 guesses are written.
		this.maxIterations = 200;
		// Tolerance is relative to the goal with an absolute floor: a goal of 1000 gives 1E-05,
		// while any goal with magnitude below 10 falls back to 1E-07.
		this.tolerance = Math.Max(Math.Abs(goal) * 1E-08, 1E-07);
		this.solver = solver;
		this.worksheet = (Worksheet2)source.Worksheet;
		this.context = this.worksheet.GetWorkbookSet();
		this.calcVersion = this.CalcContext().NextVersion();
		this.Target.ValidateEdit(true, false, true, true);
		this.Target.CheckSingleCell();
		this.Source.CheckSingleCell();
		this.Source.CheckSameSheet(target);
	}

	internal void RequestRecalc()
	{
		if (!this.worksheet.IsDisposed())
		{
			this.Target.CommitChange(CalcRequest.Values);
		}
	}

	internal bool Solve()
	{
		// The caller's calculation mode is saved, and automatic calculation is forced only while
		// Next runs.
		SpreadsheetGear.Calculation calculation = ((SpreadsheetGear.IWorkbookSet)this.context).Calculation;
		((SpreadsheetGear.IWorkbookSet)this.context).Calculation = SpreadsheetGear.Calculation.Automatic;
		while (this.Next())
		{
		}
		((SpreadsheetGear.IWorkbookSet)this.context).Calculation = calculation;
		// After the saved mode is restored, a values commit is requested for Target, and a full
		// Calculate runs only when the caller was already in automatic mode.
		this.RequestRecalc();
		if (calculation == SpreadsheetGear.Calculation.Automatic)
		{
			this.context.Calculate();
		}
		return this.converged;
	}

	private void SetTargetValue(double value)
	{
		int column = this.Target.Column;
		this.Sheet().SetCellNumber(this.Target.Row, column, value, true);
		this.targetValue = value;
		this.Sheet().SetRowFlag(column, false);
	}

	internal virtual bool Next()
	{
		bool result;
		try
		{
			// A maxIterations of 0 disables the cap.
			if (this.iteration == this.maxIterations && this.maxIterations != 0)
			{
				result = false;
				return result;
			}
			// Target must already hold a number for a normal step; otherwise see the seeding
			// branch below.
			object value = this.Target.Value;
			if (value is double)
			{
				this.targetValue = (double)value;
				value = this.Source.Value;
				if (value is double)
				{
					this.sourceValue = (double)value;
					if (Math.Abs(this.sourceValue - this.goalValue) <= this.tolerance)
					{
						this.converged = true;
						result = false;
						return result;
					}
				}
				else
				{
					// A non-number Source reaches the solver as NaN, which its comparisons treat
					// as neither below nor above the goal.
					this.sourceValue = double.NaN;
				}
				double num = this.solver.NextGuess(this.sourceValue, this.goalValue, this.targetValue, this.iteration);
				// The search ends with converged still false when the solver repeats the current
				// target or returns a value MathHelper.IsFinite rejects.
				if (num != this.targetValue && MathHelper.IsFinite(ref num))
				{
					this.SetTargetValue(num);
					this.iteration++;
					result = true;
					return result;
				}
				result = false;
			}
			else
			{
				// A non-number Target gets a single seeding write of 0 on the first step; on any
				// later step it ends the search.
				if (this.iteration != 0)
				{
					result = false;
					return result;
				}
				this.SetTargetValue(0.0);
				this.iteration++;
				result = true;
			}
		}
		catch
		{
			// Any exception during a step ends the search with a false result instead of
			// propagating.
			result = false;
		}
		return result;
	}

	internal void Stop()
	{
		GoalSeeker obj = this;
		// The flag is written under the same lock that TryStep reads it under.
		lock (obj)
		{
			this.stopped = true;
		}
	}

	internal bool TryStep()
	{
		bool result = false;
		bool flag = true;
		GoalSeeker obj = this;
		lock (obj)
		{
			// Only these checks run under the lock; Next runs outside it, so a Stop arriving
			// mid-step takes effect on the following call.
			if (this.stopped || this.worksheet.IsDisposed() || this.calcVersion != this.CalcContext().NextVersion())
			{
				flag = false;
			}
		}
		if (flag)
		{
			result = this.Next();
		}
		// Whenever a step returns false, including when the checks above fail, the context's
		// goalSeeker link is cleared if it still points at this instance.
		if (!result && this.CalcContext().goalSeeker == this)
		{
			this.CalcContext().goalSeeker = null;
		}
		return result;
	}

	/// <summary>
	/// The solver keeps the best sample below the goal (the largest source under it) and the best
	/// above it (the smallest source over it). Until both exist, it probes around a start point.
	/// After that it takes secant steps between them, falling back to bisection when a secant guess
	/// leaves the bracket, makes things worse, or secantCount reaches 27.
	/// </summary>
	internal class BracketSolver
	{
		private int probeExponent;
		private double startSource;
		private bool hasLow;
		private bool hasHigh;
		private double lowTarget;
		private double lowSource;
		private double highTarget;
		private double highSource;
		private double step;
		private double baseStep;
		private double startTarget;
		private double lastTarget;
		private double lastSource;
		private SolverState previousState;
		private SolverState state;
		private bool lowUpdated;
		private bool highUpdated;
		private int secantCount;
		private ProbeDirection direction;

		internal double NextGuess(double sourceValue, double goalValue, double targetValue, int iteration)
		{
			double result = targetValue;
			// An exact hit returns the current target, which Next treats as the end of the search.
			if (sourceValue == goalValue)
			{
				return targetValue;
			}
			bool restarted = false;
			int progress = 0;
			if (this.state != SolverState.Start)
			{
				// progress is -1 if this sample is closer to the goal than the previous one, +1 if
				// it is farther, and 0 otherwise; it stays 0 on the first call.
				progress = BracketSolver.CompareProgress(sourceValue, this.lastSource, goalValue);
			}
			// Outside bisection each sample may tighten the bracket, and the first time both sides
			// are known, the opposite side becomes the secant's previous point.
			if (this.state != SolverState.Bisect)
			{
				if (sourceValue < goalValue)
				{
					if (!this.hasLow || sourceValue > this.lowSource)
					{
						this.hasLow = true;
						this.lowTarget = targetValue;
						this.lowSource = sourceValue;
						if (this.state != SolverState.Secant && this.hasHigh)
						{
							this.lastTarget = this.highTarget;
							this.lastSource = this.highSource;
							this.state = SolverState.Secant;
						}
					}
				}
				else if (sourceValue > goalValue)
				{
					if (!this.hasHigh || sourceValue < this.highSource)
					{
						this.hasHigh = true;
						this.highTarget = targetValue;
						this.highSource = sourceValue;
						if (this.state != SolverState.Secant && this.hasLow)
						{
							this.lastTarget = this.lowTarget;
							this.lastSource = this.lowSource;
							this.state = SolverState.Secant;
						}
					}
				}
				else
				{
					// Equality already returned above, so this branch means sourceValue is NaN,
					// and the search restarts from the best known point.
					this.RestartProbe(ref sourceValue, goalValue, ref targetValue, ref result);
					restarted = true;
				}
			}
			if (!restarted)
			{
				bool repeat = true;
				while (repeat)
				{
					repeat = false;
					switch (this.state)
					{
					case SolverState.Start:
						this.startTarget = targetValue;
						this.startSource = sourceValue;
						// The first probe moves the target by 1% of itself, or by 0.01 from zero;
						// for a target of 50 the guess is 50.5.
						if (targetValue != 0.0)
						{
							this.baseStep = targetValue / 100.0;
						}
						else
						{
							this.baseStep = 0.01;
						}
						this.step = this.baseStep;
						result += this.baseStep;
						this.probeExponent = 1;
						this.state = SolverState.Probing;
						this.direction = ProbeDirection.Up;
						break;
					case SolverState.Probing:
						// Once a probe beats the start sample, the state switches to expanding
						// steps in the probe's direction, and the switch re-runs on the same
						// sample.
						if (BracketSolver.CompareProgress(sourceValue, this.startSource, goalValue) < 0)
						{
							// A step of exactly plus or minus 0.01 is widened to plus or minus
							// 0.05 before expanding.
							if (this.step == 0.01)
							{
								this.step = 0.05;
							}
							else if (this.step == -0.01)
							{
								this.step = -0.05;
							}
							this.state = SolverState.Expanding;
							repeat = true;
						}
						else
						{
							double probeStep;
							// Otherwise probes alternate around the start point with widening and
							// narrowing offsets, and direction names the probe just issued. With
							// start 50 and baseStep 0.5, the guesses after 50.5 are 49, 49.875,
							// 50.125, 52, 48 and so on.
							switch (this.direction)
							{
							case ProbeDirection.Up:
								this.direction = ProbeDirection.Down;
								probeStep = -this.baseStep * (1 << this.probeExponent);
								break;
							case ProbeDirection.Down:
								this.probeExponent++;
								this.direction = ProbeDirection.DownFine;
								probeStep = -this.baseStep / (1 << this.probeExponent);
								break;
							case ProbeDirection.UpFine:
								this.direction = ProbeDirection.Up;
								probeStep = this.baseStep * (1 << this.probeExponent);
								break;
							default:
								this.direction = ProbeDirection.UpFine;
								probeStep = this.baseStep / (1 << this.probeExponent);
								break;
							}
							this.step = probeStep;
							result = this.startTarget + probeStep;
						}
						break;
					case SolverState.Expanding:
						// A step that moved away from the goal restarts probing from the best
						// point found so far.
						if (progress > 0)
						{
							this.RestartProbe(ref sourceValue, goalValue, ref targetValue, ref result);
						}
						else
						{
							// Steps double only after a coarse Up or Down probe, and fine probes
							// keep their size. A step under 1E-08 of the current target restarts
							// probing instead of being taken.
							if (this.direction == ProbeDirection.Up || this.direction == ProbeDirection.Down)
							{
								this.step *= 2.0;
							}
							if (Math.Abs(this.step / result) < 1E-08)
							{
								this.RestartProbe(ref sourceValue, goalValue, ref targetValue, ref result);
							}
							else
							{
								result += this.step;
							}
						}
						break;
					case SolverState.Secant:
						// secantCount counts consecutive secant steps; bisection takes over at 27,
						// or as soon as a secant step made things worse.
						if (this.previousState == SolverState.Secant)
						{
							this.secantCount++;
							if (this.secantCount == 27 || progress > 0)
							{
								this.state = SolverState.Bisect;
								repeat = true;
								break;
							}
						}
						else
						{
							this.secantCount = 0;
						}
						// The secant guess uses the previous and current (target, source) samples.
						// A guess not strictly between the two bracket targets is retried against
						// the bracket end on the other side of the goal.
						result = MathHelper.Interpolate(this.lastTarget, this.lastSource, targetValue, sourceValue, goalValue);
						if (result <= Math.Min(this.lowTarget, this.highTarget) || result >= Math.Max(this.lowTarget, this.highTarget))
						{
							if (sourceValue < goalValue)
							{
								result = MathHelper.Interpolate(this.highTarget, this.highSource, targetValue, sourceValue, goalValue);
							}
							else
							{
								result = MathHelper.Interpolate(this.lowTarget, this.lowSource, targetValue, sourceValue, goalValue);
							}
							if (result <= Math.Min(this.lowTarget, this.highTarget) || result >= Math.Max(this.lowTarget, this.highTarget))
							{
								// previousState is set so that the Bisect case treats this as a
								// fresh entry and starts from the midpoint, even when this was the
								// first secant step.
								this.previousState = SolverState.Secant;
								this.state = SolverState.Bisect;
								repeat = true;
							}
						}
						break;
					case SolverState.Bisect:
						// On entry, bisection resets the update flags and guesses the bracket
						// midpoint; targets 2 and 6 give 4.
						if (this.previousState != SolverState.Bisect)
						{
							this.highUpdated = false;
							this.lowUpdated = false;
							result = (this.lowTarget + this.highTarget) * 0.5;
						}
						else if (sourceValue < goalValue || sourceValue > goalValue)
						{
							if (sourceValue < goalValue)
							{
								this.lowTarget = targetValue;
								this.lowSource = sourceValue;
								this.lowUpdated = true;
							}
							else
							{
								this.highTarget = targetValue;
								this.highSource = sourceValue;
								this.highUpdated = true;
							}
							if (this.lowUpdated & this.highUpdated)
							{
								this.state = SolverState.Secant;
								repeat = true;
							}
							else
							{
								result = (this.lowTarget + this.highTarget) * 0.5;
							}
						}
						else
						{
							// A NaN source during bisection restarts probing.
							this.RestartProbe(ref sourceValue, goalValue, ref targetValue, ref result);
						}
						break;
					}
				}
			}
			// After a restart these record the point RestartProbe chose, because it rewrites both
			// refs.
			this.lastTarget = targetValue;
			this.lastSource = sourceValue;
			this.previousState = this.state;
			return result;
		}

		/// <summary>
		/// Returns -1 when value is nearer the goal than previous, +1 when farther, and 0 when
		/// equal or when value is NaN. With goal 10 and previous 4, a value of 7 or 13 gives -1.
		/// </summary>
		private static int CompareProgress(double value, double previous, double goal)
		{
			if (double.IsNaN(value))
			{
				return 0;
			}
			int result = 0;
			if (value < goal && previous < goal)
			{
				if (value > previous)
				{
					result = -1;
				}
				else if (value < previous)
				{
					result = 1;
				}
			}
			else if (value > goal && previous > goal)
			{
				if (value < previous)
				{
					result = -1;
				}
				else if (value > previous)
				{
					result = 1;
				}
			}
			else
			{
				// On opposite sides of the goal, absolute distances decide: goal 10, previous 4
				// and value 17 give Sign(7 - 6) = 1.
				result = Math.Sign(Math.Abs(value - goal) - Math.Abs(previous - goal));
			}
			return result;
		}

		/// <summary>
		/// Restarts from whichever of the last sample, the low bracket or the high bracket is
		/// nearest the goal, and hands that point back through the refs.
		/// </summary>
		private void RestartProbe(ref double sourceValue, double goalValue, ref double targetValue, ref double result)
		{
			targetValue = this.lastTarget;
			sourceValue = this.lastSource;
			if (this.hasLow && BracketSolver.CompareProgress(this.lowSource, sourceValue, goalValue) < 0)
			{
				targetValue = this.lowTarget;
				sourceValue = this.lowSource;
			}
			if (this.hasHigh && BracketSolver.CompareProgress(this.highSource, sourceValue, goalValue) < 0)
			{
				targetValue = this.highTarget;
				sourceValue = this.highSource;
			}
			// With both brackets known, the high side is forgotten when the low sample was chosen;
			// otherwise the low side is forgotten.
			if (this.hasLow && this.hasHigh)
			{
				if (targetValue == this.lowTarget)
				{
					this.hasHigh = false;
				}
				else
				{
					this.hasLow = false;
				}
			}
			// The rest re-seeds exactly as the Start state does, first probing at the chosen
			// target plus 1% of it.
			result = targetValue;
			this.startTarget = targetValue;
			this.startSource = sourceValue;
			if (targetValue != 0.0)
			{
				this.baseStep = targetValue / 100.0;
			}
			else
			{
				this.baseStep = 0.01;
			}
			this.step = this.baseStep;
			result += this.baseStep;
			this.probeExponent = 1;
			this.state = SolverState.Probing;
			this.direction = ProbeDirection.Up;
		}

		private enum SolverState : byte
		{
			Start,
			Probing,
			Expanding,
			Secant,
			Bisect
		}

		private enum ProbeDirection
		{
			Up,
			Down,
			DownFine,
			UpFine
		}
	}
}
