/*
 * Unit tests for the core pieces under the game: booting, natural string order, string encryption,
 * coroutine tasks and their queues and groups, and the instance state machine. The task tests boot
 * a loader, then count frames with World.Frames to show on which frame each coroutine step runs.
 * The state machine test records enter and exit calls to show their order and which state counts
 * as current during each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using EvbeDor;
using UnityEngine;
using UnityExtensions;
using Xunit;

public class CoreTests
{
    [Fact]
    public void BootStartsTheServices()
    {
        GameLoader loader = World.Boot();
        Assert.Same(loader, GameLoader.Instance);
        Assert.NotNull(Service.Get<TaskManager>());
    }

    [Fact]
    public void NaturalOrderPutsSmallerNumbersFirst()
    {
        // Invariant culture, so the order does not depend on the machine's settings.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var names = new List<string> { "a10", "b1", "a2", "a1" };
        names.Sort(new AlphanumComparatorFast());
        Assert.Equal(new[] { "a1", "a2", "a10", "b1" }, names);
        // The second number has 21 digits, more than a 64-bit integer holds, yet it must still
        // sort after the 11-digit one.
        var ids = new List<string> { "id100000000000000000000", "id99999999999" };
        ids.Sort(new AlphanumComparatorFast());
        Assert.Equal(new[] { "id99999999999", "id100000000000000000000" }, ids);
    }

    [Fact]
    public void EncryptionRoundTripsAndRefusesTamperedInput()
    {
        string secret = "{\"level\":12}";
        string cipher = secret.Encrypt();
        Assert.NotEqual(secret, cipher);
        Assert.Equal(secret, cipher.Decrypt());

        byte[] bytes = Convert.FromBase64String(cipher);
        // Zeroing the last byte of the decoded cipher must make decryption throw with
        // DecryptionFailure rather than return altered text.
        bytes[bytes.Length - 1] = 0;
        var e = Assert.Throws<EncryptionException>(() => Convert.ToBase64String(bytes).Decrypt());
        Assert.Equal(EncryptionException.Code.DecryptionFailure, e.ErrorCode);
    }

    static IEnumerator Steps(List<string> log)
    {
        log.Add("start");
        yield return null;
        log.Add("frame");
        yield return new WaitForSeconds(0.2f);
        log.Add("end");
    }

    [Fact]
    public void StartTaskRunsACoroutineAcrossFrames()
    {
        GameLoader loader = World.Boot();
        var log = new List<string>();
        // StartTask runs the first step at once, before any frame passes.
        loader.StartTask(Steps(log));
        Assert.Equal(new[] { "start" }, log);
        World.Frames(1);
        Assert.Equal(new[] { "start", "frame" }, log);
        // The 0.2 second wait outlasts three more frames but has ended after seven.
        World.Frames(3);
        Assert.Equal(2, log.Count);
        World.Frames(4);
        Assert.Equal(new[] { "start", "frame", "end" }, log);
    }

    static IEnumerator Note(List<string> log, string text)
    {
        yield return null;
        log.Add(text);
    }

    [Fact]
    public void LinkListTaskRunsItsQueueInOrderAndCanRunAgain()
    {
        GameLoader loader = World.Boot();
        var log = new List<string>();
        var queue = new LinkListTask(loader);
        queue.addTask(Note(log, "a"));
        // A null task is accepted and adds nothing to the log.
        queue.addTask((Task)null);
        queue.addTask(Appender(queue, log));
        queue.addTask(Note(log, "c"));
        queue.Start();
        World.Frames(10);
        // The running task appended "tail" and put "head" first: head runs next, tail last.
        Assert.Equal(new[] { "a", "b", "head", "c", "tail" }, log);
        Assert.True(queue.isEmpty);

        // The emptied queue takes new tasks and can be started again.
        queue.addTask(Note(log, "again"));
        Assert.False(queue.isEmpty);
        queue.Start();
        World.Frames(2);
        Assert.Equal("again", log[log.Count - 1]);
    }

    static IEnumerator Appender(LinkListTask queue, List<string> log)
    {
        queue.addTask(Note(log, "tail"));
        queue.addTaskToHead(new Task(null, Note(log, "head"), false));
        yield return null;
        log.Add("b");
    }

    [Fact]
    public void TaskGroupsCountTheirTasksAndWaitForThemAll()
    {
        GameLoader loader = World.Boot();
        var log = new List<string>();
        var parallel = new ParallelTasks(loader);
        parallel.addTask(Note(log, "x"));
        // A null coroutine is not counted, so the group holds 2 tasks.
        parallel.addTask((IEnumerator)null);
        parallel.addTask(Note(log, "y"));
        var series = new SeriesTasks(loader);
        series.addTask(parallel);
        series.addTask(Note(log, "after"));
        Assert.Equal(2, parallel.taskCnt);
        series.Start();
        // Both parallel tasks end on the same frame; the series starts "after" only on the next
        // frame, once the group is done.
        World.Frames(1);
        Assert.Equal(new[] { "x", "y" }, log);
        World.Frames(1);
        Assert.Equal(new[] { "x", "y", "after" }, log);

        bool passed = false;
        // An empty group is done at once, so its UntilDone lets the waiting coroutine through on
        // the first frame.
        loader.StartTask(AfterEmptyGroup(new ParallelTasks(loader), () => passed = true));
        World.Frames(1);
        Assert.True(passed);
    }

    static IEnumerator AfterEmptyGroup(ParallelTasks empty, Action done)
    {
        yield return empty.UntilDone;
        done();
    }

    class Recorded : InstFiniteState
    {
        private readonly List<string> m_log;
        public Recorded(int id, InstFSMManager fsm, List<string> log) : base(id, fsm) { m_log = log; }
        /// <summary>
        /// Logs the previous and current ids during entry, showing that the current id has already
        /// changed when onEnterState runs.
        /// </summary>
        public override void onEnterState() { m_log.Add("enter " + GetId() + " prev " + m_FSM.GetPreviousStateId() + " cur " + m_FSM.GetCurrentStateId()); }
        public override void onExitState() { m_log.Add("exit " + GetId()); }
    }

    [Fact]
    public void StateMachineExitsThenRecordsThenEnters()
    {
        var log = new List<string>();
        var fsm = new InstFSMManager();
        fsm.AddState(new Recorded(3, fsm, log));
        fsm.AddState(new Recorded(0, fsm, log));
        Assert.Equal(-1, fsm.GetCurrentStateId());
        // An id with no state changes nothing: current stays -1 and no state is returned.
        fsm.ChangeState(7);
        Assert.Null(fsm.GetCurrentState());
        fsm.ChangeState(3);
        fsm.ChangeState(0);
        // Unknown id 9 leaves state 0 current and calls no exit.
        fsm.ChangeState(9);
        Assert.Equal(new[] { "enter 3 prev -1 cur 3", "exit 3", "enter 0 prev 3 cur 0" }, log);
        Assert.Equal(0, fsm.GetCurrentStateId());
    }
}
