/*
 * Maps date serial numbers from a series onto an axis counted in whole days, months or years.
 * Configure must run first: it takes the series data, finds its bounds, picks a base unit and
 * snaps both bounds to it, and ToIndex, ToPosition and BucketCount then use those bounds.
 * Initialize and NextValue form a stepping iterator that AddSteps and BuildTicks drive. They share
 * the baseDate and workDate fields with CountUnits and Snap, so each such call overwrites dates
 * the others set.
 */
using System;
using System.Collections.Generic;

using sys = System;

internal class DateAxisScaler
{
	private AxisAdapter axis;

	private DateHelper workDate;

	private DateHelper baseDate;

	private RangeArea.AreaCollection data;

	private SpreadsheetGear.Charts.TimeUnit baseUnit;

	private double minimum;

	private double maximum;

	private int unitCount;

	private int pointLimit;

	private bool date1904;

	private SpreadsheetGear.Charts.TimeUnit stepUnit;

	private double stepOffset;

	private double stepIndex;

	private double stepScale;

	private double stepSize;

	[System.Runtime.CompilerServices.SpecialName]
	internal AxisAdapter.AxisScale Options()
	{
		return this.axis.GetScale();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.Charts.TimeUnit BaseUnit()
	{
		return this.baseUnit;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int BucketCount()
	{
		// Both ends are counted, so bounds two units apart give unitCount 2 and 3 buckets.
		return this.unitCount + 1;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal RangeArea.AreaCollection DataSource()
	{
		return this.data;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int DataPointCount()
	{
		return this.DataSource().Index();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool HasData()
	{
		return this.DataSource().IsSorted();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double Maximum()
	{
		return this.maximum;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double Minimum()
	{
		return this.minimum;
	}

	internal void ApplyTo(Position2 a_0)
	{
		bool flag = this.IsStart(a_0.GetKind());
		if (flag)
		{
			double double_ = a_0.GetBid();
			int int_ = this.ToIndex(double_);
			a_0.SetPrice(int_);
		}
	}

	internal int ToIndex(double a_0)
	{
		return this.CountUnits(this.minimum, a_0);
	}

	internal double ToPosition(double a_0)
	{
		// With minimum 100, maximum 110 and unitCount 10, a value of 105 gives 0.5 × 10 = 5. A
		// zero-width range maps every value to 0.
		double num = sys.Math.Abs(this.maximum - this.minimum);
		return ((num > 0.0) ? ((a_0 - this.minimum) / num) : 0.0) * this.unitCount;
	}

	internal double GetValue(int a_0, out Alignment2 a_1)
	{
		return this.data.GetNumericValue(a_0, out a_1);
	}

	internal void GetBounds(int a_0, out double a_1, out double a_2)
	{
		a_1 = this.minimum;
		a_2 = this.maximum;
	}

	internal double AddSteps(double a_0, double a_1)
	{
		// a_1 is truncated to a whole number of steps, and the result is snapped to the start of
		// its unit.
		this.Initialize(this.baseUnit, a_0, (int)a_1);
		double double_ = this.NextValue();
		return this.Snap(this.baseUnit, double_);
	}

	internal void BuildTicks(List<FormulaNodes.ResultSink> a_0, SpreadsheetGear.Charts.TimeUnit a_1, int a_2)
	{
		a_0.Clear();
		this.Initialize(a_1, this.minimum, a_2);
		double num2;
		// The loop also stops when a step fails to move forward, for example with a step of 0 or
		// once NextValue returns its fixed value.
		for (double num = this.minimum; num <= this.maximum; num = num2)
		{
			FormulaNodes.ResultSink pClass = new FormulaNodes.ResultSink(false);
			pClass.SetNumber(num);
			a_0.Add(pClass);
			num2 = this.NextValue();
			bool flag = num2 <= num;
			if (flag)
			{
				break;
			}
		}
	}

	internal void Initialize(SpreadsheetGear.Charts.TimeUnit a_0, double a_1, int a_2)
	{
		// stepIndex starts at 1 and stepOffset is the start minus one stepScale, so the first
		// NextValue gives start + stepSize × stepScale. For Years, month index 62 with step 1
		// gives 62 + 12 = 74.
		this.baseDate.SetSerial(a_1, this.date1904);
		this.stepSize = a_2;
		this.stepIndex = 1.0;
		this.stepScale = 1.0;
		this.stepUnit = a_0;
		SpreadsheetGear.Charts.TimeUnit timeUnit_ = a_0;
		switch (timeUnit_)
		{
		case SpreadsheetGear.Charts.TimeUnit.Days:
		default:
			this.stepOffset = this.baseDate.SerialDay() - this.stepScale;
			break;
		case SpreadsheetGear.Charts.TimeUnit.Months:
			this.stepOffset = DateAxisScaler.ToMonthIndex(ref this.baseDate) - this.stepScale;
			break;
		case SpreadsheetGear.Charts.TimeUnit.Years:
			this.stepScale *= 12.0;
			this.stepOffset = DateAxisScaler.ToMonthIndex(ref this.baseDate) - this.stepScale;
			break;
		}
	}

	internal double NextValue()
	{
		this.stepIndex += this.stepSize;
		double result;
		double num = this.stepIndex * this.stepScale + this.stepOffset;
		SpreadsheetGear.Charts.TimeUnit timeUnit_ = this.stepUnit;
		switch (timeUnit_)
		{
		case SpreadsheetGear.Charts.TimeUnit.Days:
		default:
			result = (int)sys.Math.Round(num);
			break;
		case SpreadsheetGear.Charts.TimeUnit.Months:
		case SpreadsheetGear.Charts.TimeUnit.Years:
		{
			// The index is split back into year and month, and the base day is kept but raised to
			// at least 1, so index 74 becomes year 6, month 3. A day that does not fit gives a
			// negative serial, so the day is lowered one at a time and the loop stops once it
			// reaches 28 or less.
			int int_ = sys.Math.Max(this.baseDate.Day(), 1);
			int num2 = (int)sys.Math.Round(num);
			int num3 = num2 % 12;
			int num4 = num2 / 12;
			result = DateHelper.ToSerial(num4, num3 + 1, int_, this.date1904, true);
			while (!(result >= 0.0))
			{
				bool flag = int_ <= 28;
				if (flag)
				{
					break;
				}
				int_--;
				result = DateHelper.ToSerial(num4, num3 + 1, int_, this.date1904, true);
			}
			break;
		}
		}
		// An invalid serial is replaced by a fixed value instead of being returned.
		bool flag2 = !DateHelper.IsValidSerial(result, this.date1904);
		if (flag2)
		{
			result = 2958465.0;
		}
		return result;
	}

	internal double Snap(SpreadsheetGear.Charts.TimeUnit a_0, double a_1)
	{
		// Days keeps the whole day, Months moves to day 1 of the month, and Years moves to the
		// first day of the year.
		this.workDate.SetSerial(a_1, this.date1904);
		SpreadsheetGear.Charts.TimeUnit timeUnit_ = a_0;
		double result;
		switch (timeUnit_)
		{
		case SpreadsheetGear.Charts.TimeUnit.Days:
		default:
			result = this.workDate.SerialDay();
			break;
		case SpreadsheetGear.Charts.TimeUnit.Months:
			result = DateHelper.ToSerial(this.workDate.Year(), this.workDate.Month(), 1, this.date1904, true);
			break;
		case SpreadsheetGear.Charts.TimeUnit.Years:
			result = DateHelper.ToSerial(this.workDate.Year(), 1, 1, this.date1904, true);
			break;
		}
		return result;
	}

	internal bool Configure(AxisAdapter a_0, ChartSeriesReference a_1, int a_2)
	{
		this.axis = a_0;
		this.data = a_1.SeriesData();
		this.pointLimit = a_2;
		this.date1904 = (this.axis.GetChart().GetWorkbookSettings().Date1904);
		double num = this.DataSource().MinValue();
		double num2 = this.DataSource().MaxValue();
		// When the series holds more points than the limit, the bounds come only from
		// Start-aligned values among the first pointLimit points. The first such value sets both
		// bounds, and if there is none both stay 0.
		bool flag = this.pointLimit < this.DataPointCount();
		if (flag)
		{
			num = 0.0;
			num2 = 0.0;
			bool flag2 = false;
			for (int i = 0; i < this.pointLimit; i++)
			{
				Alignment2 alignment;
				double num3 = this.GetValue(i, out alignment);
				bool flag3 = this.IsStart(alignment);
				if (flag3)
				{
					if (flag2)
					{
						bool flag4 = num3 < num;
						if (flag4)
						{
							num = num3;
						}
						bool flag5 = num3 > num2;
						if (flag5)
						{
							num2 = num3;
						}
					}
					else
					{
						num = (num2 = num3);
						flag2 = true;
					}
				}
			}
		}
		bool flag6 = this.Options().IsBaseUnitAuto();
		if (flag6)
		{
			// An automatic unit follows the smallest step between values: below 28 gives Days,
			// below 365 gives Months, and anything else gives Years.
			double num4 = this.data.MinStep();
			bool flag7 = num4 < 28.0;
			if (flag7)
			{
				this.baseUnit = SpreadsheetGear.Charts.TimeUnit.Days;
			}
			else
			{
				bool flag8 = num4 < 365.0;
				if (flag8)
				{
					this.baseUnit = SpreadsheetGear.Charts.TimeUnit.Months;
				}
				else
				{
					this.baseUnit = SpreadsheetGear.Charts.TimeUnit.Years;
				}
			}
		}
		else
		{
			this.baseUnit = this.Options().GetBaseUnit();
		}
		// Fails if either bound is not a valid serial or the range needs more than 32760 buckets.
		return this.TrySetBounds(num, num2) && this.BucketCount() <= 32760;
	}

	internal void SetRange(double a_0, double a_1)
	{
		AxisAdapter.AxisScale pClass = this.axis.GetScale();
		bool flag = pClass.IsMinimumAuto();
		bool flag2 = pClass.IsMaximumAuto();
		double num = flag ? a_0 : pClass.GetMinimum();
		double num2 = flag2 ? a_1 : pClass.GetMaximum();
		// A fixed end wins over an automatic one: an automatic minimum above a fixed maximum is
		// lowered to it, and an automatic maximum below a fixed minimum is raised to it.
		bool flag3 = flag && !flag2 && num > num2;
		if (flag3)
		{
			num = num2;
		}
		bool flag4 = flag2 && !flag && num2 < num;
		if (flag4)
		{
			num2 = num;
		}
		this.TrySetBounds(num, num2);
		// If TrySetBounds rejects the bounds, the earlier bounds stay. The count is capped and the
		// maximum is recomputed from the capped count.
		bool flag6 = this.unitCount > 2147483646;
		if (flag6)
		{
			this.unitCount = 2147483646;
			this.maximum = this.AddSteps(this.minimum, this.unitCount);
		}
	}

	private int CountUnits(double a_0, double a_1)
	{
		this.baseDate.SetSerial(a_0, this.date1904);
		this.workDate.SetSerial(a_1, this.date1904);
		SpreadsheetGear.Charts.TimeUnit timeUnit_ = this.baseUnit;
		int result;
		switch (timeUnit_)
		{
		case SpreadsheetGear.Charts.TimeUnit.Days:
		default:
			// Years compares only the year numbers, so months and days are ignored.
			result = this.workDate.SerialDay() - this.baseDate.SerialDay();
			break;
		case SpreadsheetGear.Charts.TimeUnit.Months:
			result = DateAxisScaler.ToMonthIndex(ref this.workDate) - DateAxisScaler.ToMonthIndex(ref this.baseDate);
			break;
		case SpreadsheetGear.Charts.TimeUnit.Years:
			result = this.workDate.Year() - this.baseDate.Year();
			break;
		}
		return result;
	}

	internal static int ToMonthIndex(ref DateHelper a_0)
	{
		// Months are 1-based, so year 5, month 3 gives 5 × 12 + 2 = 62.
		return a_0.Year() * 12 + a_0.Month() - 1;
	}

	private bool TrySetBounds(double a_0, double a_1)
	{
		bool result;
		bool flag = DateHelper.IsValidSerial(a_0, this.date1904) && DateHelper.IsValidSerial(a_1, this.date1904);
		if (flag)
		{
			// A maximum below the minimum is raised to the minimum before both are snapped.
			bool flag2 = a_1 < a_0;
			if (flag2)
			{
				a_1 = a_0;
			}
			this.minimum = this.Snap(this.baseUnit, a_0);
			this.maximum = this.Snap(this.baseUnit, a_1);
			this.unitCount = this.CountUnits(this.minimum, this.maximum);
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	private bool IsStart(Alignment2 a_0)
	{
		return a_0 == Alignment2.Start;
	}

	internal DateAxisScaler()
	{
	}
}
