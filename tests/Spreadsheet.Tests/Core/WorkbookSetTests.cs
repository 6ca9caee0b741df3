/*
 * Tests the workbook set's lock, the nesting of its updates and its calculation event. The same
 * thread can take the lock more than once, and other threads wait until it has been released as
 * many times as it was taken. BeginUpdate and EndUpdate nest the same way. EndCalculate is raised
 * by Calculate, and it is not raised from a pool thread after ReleaseLock when the workbook has no
 * view.
 */
using SpreadsheetGear;
using System;
using System.Threading;
using Xunit;

namespace Spreadsheet.Tests.Core
{
    public class WorkbookSetTests
    {
        public WorkbookSetTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void TheLockKeepsOtherThreadsWaitingUntilItIsReleased()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorkbookSet set = workbook.WorkbookSet;
            // The same thread takes the lock twice, so two ReleaseLock calls are needed before
            // another thread can take it.
            set.GetLock();
            set.GetLock();
            object seen = null;
            // The other thread reads A1 only once it holds the lock, so seen records the last
            // value written while the main thread held it.
            Thread other = new Thread(() => { set.GetLock(); seen = workbook.Worksheets[0].Cells["A1"].Value; set.ReleaseLock(); });
            other.Start();
            workbook.Worksheets[0].Cells["A1"].Value = 1.0;
            // The thread has not finished within 200 ms, which shows it is still waiting for the
            // lock.
            Assert.False(other.Join(200));
            Assert.True(set.HasLock);
            workbook.Worksheets[0].Cells["A1"].Value = 2.0;
            set.ReleaseLock();
            // One release out of two leaves the lock held, so the thread keeps waiting.
            Assert.False(other.Join(200));
            set.ReleaseLock();
            // The second release frees the lock; the thread then reads 2.0, the value written
            // before the releases.
            Assert.True(other.Join(5000));
            Assert.Equal(2.0, seen);
            Assert.False(set.HasLock);
            // Releasing a lock that is not held throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => set.ReleaseLock());
        }

        /// <summary>
        /// Without a view, calls need no lock, so releasing one queues no calculation on a pool
        /// thread that would run beside the caller's next reads.
        /// </summary>
        [Fact]
        public void WithoutAViewReleasingTheLockCalculatesNothingOnAPoolThread()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorkbookSet set = workbook.WorkbookSet;
            int background = 0;
            // Only EndCalculate events that carry the BackgroundThread argument are counted.
            set.EndCalculate += (sender, e) => { if (e == EndCalculateEventArgs.BackgroundThread) background++; };
            set.GetLock();
            workbook.Worksheets[0].Cells["A1"].Formula = "=2*3";
            set.ReleaseLock();
            // Gives any queued background calculation time to run and raise its event before the
            // count is checked.
            Thread.Sleep(500);

            Assert.Equal(0, background);
            // The formula still reads as 6, with no background calculation counted.
            Assert.Equal(6.0, workbook.Worksheets[0].Cells["A1"].Value);
        }

        [Fact]
        public void BeginUpdateHoldsTheLockUntilTheMatchingEndUpdate()
        {
            IWorkbookSet set = Factory.GetWorkbookSet();
            // Two BeginUpdate calls need two EndUpdate calls: the lock is still held after the
            // first and gone after the second, and a third EndUpdate throws.
            set.BeginUpdate();
            set.BeginUpdate();
            set.EndUpdate();
            Assert.True(set.HasLock);
            set.EndUpdate();
            Assert.False(set.HasLock);
            Assert.Throws<InvalidOperationException>(() => set.EndUpdate());
        }

        [Fact]
        public void EndCalculateIsRaisedAfterACalculation()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorkbookSet set = workbook.WorkbookSet;
            int raised = 0;
            set.EndCalculate += (sender, e) => raised++;
            IRange cells = workbook.Worksheets[0].Cells;
            cells["A1"].Value = 2.0;
            cells["A2"].Formula = "=A1*3";
            // A1 is changed to 5 after the formula is entered, so A2 is 5 * 3 = 15 once Calculate
            // has run.
            cells["A1"].Value = 5.0;
            set.Calculate();

            Assert.True(raised > 0);
            Assert.Equal(15.0, cells["A2"].Value);
        }
    }
}
