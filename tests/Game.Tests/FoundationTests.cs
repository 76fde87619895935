/*
 * Tests for two engine utilities that find handlers by method name. The dispatcher calls the
 * Event_<name> method of each object registered for that event name, passes the event's arguments,
 * orders calls by priority and skips destroyed components. The state machine calls its owner's
 * Enter_, Exit_ and Update_ methods for the state in play. SetState only queues a change, and
 * UpdateStateChanges applies it.
 */
using System.Collections.Generic;
using SonicDash.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EventDispatchTests : EngineTest
    {
        /// <summary>
        /// A plain object, not a component. Its private handlers are reached by name, and the
        /// listeners write to one shared list, so the list records the order they heard in.
        /// </summary>
        class Listener
        {
            public readonly List<string> Heard;
            readonly string m_name;

            public Listener(string name, List<string> heard)
            {
                m_name = name;
                Heard = heard;
            }

            /// <summary>
            /// Handles "TestPing". With "x" and 7, the listener named highest adds "highest:x7".
            /// </summary>
            void Event_TestPing(string a, int b)
            {
                Heard.Add(m_name + ":" + a + b);
            }

            void Event_TestNoArgs()
            {
                Heard.Add(m_name);
            }
        }

        /// <summary>
        /// A component, so the test can destroy its game object while its interest is still
        /// registered.
        /// </summary>
        class DispatchBehaviour : MonoBehaviour
        {
            public int Calls;

            void Event_TestNoArgs()
            {
                Calls++;
            }
        }

        [Fact]
        public void HighestPriorityHearsFirstAndArgumentsArrive()
        {
            List<string> heard = new List<string>();
            Listener low = new Listener("low", heard);
            Listener normal = new Listener("normal", heard);
            Listener highest = new Listener("highest", heard);
            // The lowest priority is registered first and the default comes in between, so the
            // expected order can't come from registration order alone.
            HLEventDispatch.RegisterInterest("TestPing", low, HLEventDispatch.Priority.Low);
            HLEventDispatch.RegisterInterest("TestPing", normal);
            HLEventDispatch.RegisterInterest("TestPing", highest, HLEventDispatch.Priority.Highest);

            HLEventDispatch.GenerateEvent("TestPing", "x", 7);

            Assert.Equal(new[] { "highest:x7", "normal:x7", "low:x7" }, heard);
            // The dispatcher is static, so the listeners are removed to leave it as the test found
            // it.
            HLEventDispatch.UnregisterAllInterests(low);
            HLEventDispatch.UnregisterAllInterests(normal);
            HLEventDispatch.UnregisterAllInterests(highest);
        }

        [Fact]
        public void NullArgumentArrayReachesParameterlessHandlerAndUnregisterStopsIt()
        {
            List<string> heard = new List<string>();
            Listener listener = new Listener("a", heard);
            HLEventDispatch.RegisterInterest("TestNoArgs", listener);

            // A null argument array still reaches the handler that takes no parameters. After
            // unregistering, the second event adds nothing, leaving one entry.
            HLEventDispatch.GenerateEvent("TestNoArgs", null);
            HLEventDispatch.UnregisterInterest("TestNoArgs", listener);
            HLEventDispatch.GenerateEvent("TestNoArgs", null);

            Assert.Equal(new[] { "a" }, heard);
        }

        [Fact]
        public void DestroyedBehaviourIsSkipped()
        {
            DispatchBehaviour b = new GameObject("listener").AddComponent<DispatchBehaviour>();
            HLEventDispatch.RegisterInterest("TestNoArgs", b);
            HLEventDispatch.GenerateEvent("TestNoArgs");
            // The interest stays registered across the destroy, so the count staying at 1 shows
            // the second event passed over the dead component.
            Object.DestroyImmediate(b.gameObject);
            HLEventDispatch.GenerateEvent("TestNoArgs");

            Assert.Equal(1, b.Calls);
            HLEventDispatch.UnregisterAllInterests(b);
        }
    }

    public class StateMachineTests : EngineTest
    {
        enum State
        {
            Idle,
            Running
        }

        class Owner
        {
            public readonly List<string> Log = new List<string>();

            void Enter_Idle() { Log.Add("enter idle"); }
            void Exit_Idle() { Log.Add("exit idle"); }
            void Enter_Running() { Log.Add("enter running"); }
            void Update_Running() { Log.Add("update running"); }
        }

        [Fact]
        public void SetStateRunsExitThenEnterOnUpdateAndReportsTypedStates()
        {
            new GameObject("time").AddComponent<TimeScaler>();
            Owner owner = new Owner();
            StateMachine<State> machine = new StateMachine<State>(owner);
            // The machine starts in Idle, the enum's first value, and this first update enters it:
            // Exit_Idle runs before Enter_Idle, which gives the log's first two entries.
            machine.UpdateStateChanges();

            // Running is only pending here. The next UpdateStateChanges logs exit idle then enter
            // running, and Update then calls Update_Running.
            machine.SetState(State.Running);
            Assert.Equal(State.Running, machine.GetPendingState());
            Assert.Equal(State.Idle, machine.getState());
            machine.UpdateStateChanges();
            machine.Update();

            Assert.Equal(new[] { "exit idle", "enter idle", "exit idle", "enter running", "update running" }, owner.Log);
            Assert.Equal(State.Running, machine.getState());
            Assert.Equal(State.Idle, machine.getPreviousState());
        }

        class ExitOnlyOwner
        {
            public int Exits;

            void Exit_Idle() { Exits++; }
        }

        [Fact]
        public void AFirstStateWithNoEnterHandlerSettlesAfterItsFirstUpdate()
        {
            new GameObject("time").AddComponent<TimeScaler>();
            ExitOnlyOwner owner = new ExitOnlyOwner();
            StateMachine<State> machine = new StateMachine<State>(owner);
            // The first call settles Idle and runs Exit_Idle once. The later calls find no change,
            // so the count stays at 1.
            machine.UpdateStateChanges();
            machine.UpdateStateChanges();
            machine.UpdateStateChanges();

            Assert.Equal(1, owner.Exits);
        }
    }
}
