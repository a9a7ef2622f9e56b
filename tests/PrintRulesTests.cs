/*
 * Exercises the in-memory rules behind printing. PrintCache keeps a separate first-in-first-out
 * queue for each printer name. A print class's stored results are read once per state, and a
 * failure is kept over a later success. A BasePrint with no client connection answers 连接断开. The
 * printer names carry a rules- prefix so these queues stay apart from other tests' jobs in the
 * static PrintCache.
 */
using EltaRia.Core;
using EltaRia.Data;
using EltaRia.Interface;
using Xunit;

namespace EltaRia.Tests
{
    public class PrintRulesTests
    {
        /// <summary>
        /// Only state and the task's printer are set, since these are all the queue tests read.
        /// </summary>
        private static PrintRequest Job(string state, string printer) => new PrintRequest { state = state, task = new PrintRequest.TaskRequest { printer = printer } };

        [Fact]
        public void EachPrinterKeepsItsOwnQueueInArrivalOrder()
        {
            PrintCache.Enqueue(null, Job("a1", "rules-A"));
            PrintCache.Enqueue(null, Job("b1", "rules-B"));
            PrintCache.Enqueue(null, Job("a2", "rules-A"));

            // Peek returns the head without removing it, so the following Dequeue still gets a1.
            Assert.Equal("a1", PrintCache.Peek("rules-A").PrintRequest.state);
            Assert.Equal("a1", PrintCache.Dequeue("rules-A").PrintRequest.state);
            Assert.Equal("b1", PrintCache.Dequeue("rules-B").PrintRequest.state);
            Assert.Equal("a2", PrintCache.Dequeue("rules-A").PrintRequest.state);
            // Dequeue on an emptied printer or an unknown one returns null rather than throwing.
            Assert.Null(PrintCache.Dequeue("rules-A"));
            Assert.Null(PrintCache.Dequeue("no-such-printer"));
        }

        [Fact]
        public void AResultIsReadOnceAndAFailureIsNotOverwrittenByASuccess()
        {
            // A short timeOut, so the read that finds no stored result gives up quickly.
            var print = new HpCustomPrint { timeOut = 100 };
            print.AddMemeryPrintResult(new PrintResponse { state = "s1", isSuccess = true });
            print.AddMemeryPrintResult(new PrintResponse { state = "s2", isSuccess = false });
            print.AddMemeryPrintResult(new PrintResponse { state = "s2", isSuccess = true });
            print.AddMemeryPrintResult(new NotifyPrintResponse { state = "s3", status = PrintResultStatus.打印完成 });

            // A PrintResponse success reads as 渲染中, while the NotifyPrintResponse passes its own
            // status 打印完成 through unchanged.
            Assert.Equal(PrintResultStatus.渲染中, print.JudgePrintComplete("s1"));
            Assert.Equal(PrintResultStatus.打印失败, print.JudgePrintComplete("s2"));
            Assert.Equal(PrintResultStatus.打印完成, print.JudgePrintComplete("s3"));
            // read once: a second look finds nothing and times out as a failure
            Assert.Equal(PrintResultStatus.打印失败, print.JudgePrintComplete("s1"));
        }

        [Fact]
        public void AClientWithoutAConnectionAnswersDisconnected()
        {
            var print = new BasePrint();
            print.AddMemeryPrintResult(new PrintResponse { state = "s1", isSuccess = true });

            Assert.Equal(PrintResultStatus.连接断开, print.JudgePrintComplete("s1"));
        }
    }
}
