/*
 * Tests the task manager's work runner and its component probe. A failing action reaches the given
 * error handler without blocking the next run. A TaskManager that is stopped and started again
 * fires its probe's connection event. With an interval of 1, the probe's IsNeedWork is true on the
 * sixth call and false on the seventh.
 */
using EltaRia.TaskManager;
using EltaRia.TaskManager.PlugIns;
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace EltaRia.Tests
{
    public class TaskManagerTests
    {
        private class Job : BaseTaskManager
        {
            /// <summary>
            /// Passes the work and error handler to DoWork under the name test, so each test can
            /// supply its own.
            /// </summary>
            public void Run(Action work, Action<Exception> error) => DoWork("test", work, error);
        }

        [Fact]
        public void AFailedWorkGoesToItsErrorHandlerAndTheJobCanRunAgain()
        {
            var job = new Job();
            Exception seen = null;
            job.Run(() => throw new InvalidOperationException("boom"), ex => seen = ex);
            bool ranAgain = false;
            // The second run has no error handler; its work must still run after the first run
            // failed.
            job.Run(() => ranAgain = true, null);

            Assert.Equal("boom", seen.Message);
            Assert.True(ranAgain);
            // Once both runs have returned, the job reports itself stopped.
            Assert.True(job.IsStop());
        }

        [Fact]
        public void AManagerStoppedAndStartedAgainRunsItsProbeAgain()
        {
            var manager = new TaskManager.TaskManager();
            var plugIns = new List<TaskManagerPlugInsEnum> { TaskManagerPlugInsEnum.TestPrintAppIsStart };
            var reported = new ManualResetEventSlim();
            // Any connection report sets the event, whatever platform or result it carries.
            manager.TestPrintAppIsStartTaskManager.onConnection += (plat, isConnected) => reported.Set();
            manager.Start(plugIns);
            manager.Stop();
            manager.Start(plugIns);
            try
            {
                Assert.True(reported.Wait(15000));
            }
            finally
            {
                // Stopped in finally, so the probe does not keep running into later tests.
                manager.Stop();
            }
        }

        [Fact]
        public void TheComponentProbeIsDueEverySixthTick()
        {
            var probe = new TestPrintAppIsStartTaskManager();
            for (int i = 1; i < 6; i++)
            {
                Assert.False(probe.IsNeedWork(1));
            }
            Assert.True(probe.IsNeedWork(1));
            Assert.False(probe.IsNeedWork(1));
        }
    }
}
