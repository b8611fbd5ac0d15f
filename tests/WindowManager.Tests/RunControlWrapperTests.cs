/*
 * Pins down how RunControlWrapper divides the five lifecycle calls and its Name between an object
 * run control and a component run control. Each recording fake appends the name of every call to
 * its Calls list, RunLifecycle makes the calls in lifecycle order, and the tests compare those
 * lists. NamedControl and its three subclasses implement both run control interfaces and add
 * IComponentInfo, IObjectInfo or both, each returning its own name, so the result shows which
 * interface of which control Name read. When a component control is given it takes every call and
 * is the Control; otherwise the object control is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.ScreenManagement.WindowManager;
using Xunit;

namespace WindowManager.Tests
{
    public class RunControlWrapperTests
    {
        /// <summary>
        /// Every method returns true, so the wrapper never meets a failing call in these tests.
        /// </summary>
        private class ComponentControl : IComponentRunControl
        {
            public readonly List<string> Calls = new List<string>();
            public bool LoadConfiguration(IHierarchicalParameterStg stg) { Calls.Add("LoadConfiguration"); return true; }
            public bool AcquireServices(IServiceProvider integrator) { Calls.Add("AcquireServices"); return true; }
            public bool Start() { Calls.Add("Start"); return true; }
            public bool Stop() { Calls.Add("Stop"); return true; }
            public bool ReleaseServices() { Calls.Add("ReleaseServices"); return true; }
        }

        private class ObjectControl : IObjectRunControl
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// The configuration is recorded with the call, so a test can see the very object that
            /// reached the control.
            /// </summary>
            public void LoadConfiguration(object configuration) { Calls.Add("LoadConfiguration " + configuration); }
            public void AcquireServices(IServiceProvider pUnkRunContext) { Calls.Add("AcquireServices"); }
            public void Start() { Calls.Add("Start"); }
            public void Stop() { Calls.Add("Stop"); }
            public void ReleaseServices() { Calls.Add("ReleaseServices"); }
        }

        /// <summary>Either control, named through the info interfaces that a subclass declares.</summary>
        private class NamedControl : ObjectControl, IComponentRunControl
        {
            /// <summary>
            /// Two separate names let a control that declares both info interfaces answer
            /// differently through each, which tells the Name tests which interface the wrapper
            /// read.
            /// </summary>
            public readonly string ComponentInfoName;
            public readonly string ObjectInfoName;
            public NamedControl(string componentInfoName, string objectInfoName) { ComponentInfoName = componentInfoName; ObjectInfoName = objectInfoName; }
            /// <summary>
            /// The component interface's methods return bool while ObjectControl's public methods
            /// of the same names return void, so they can only be implemented explicitly; they
            /// record nothing.
            /// </summary>
            bool IComponentRunControl.LoadConfiguration(IHierarchicalParameterStg stg) { return true; }
            bool IComponentRunControl.AcquireServices(IServiceProvider integrator) { return true; }
            bool IComponentRunControl.Start() { return true; }
            bool IComponentRunControl.Stop() { return true; }
            bool IComponentRunControl.ReleaseServices() { return true; }
            /// <summary>
            /// The subclasses implement only Name of the info interfaces themselves; any other
            /// member those interfaces ask for must come from these public members, which C# lets
            /// an inherited member do.
            /// </summary>
            public int Id { get; set; }
            public int ID { get; set; }
            public string Description { get; set; }
            public IEnumerable Children { get { return null; } }
            public object GetChildByName(string child) { return null; }
            public string CLSID { get { return null; } }
            public void EnumSubObjects(out object ppIUnkEnum) { ppIUnkEnum = null; }
            public object MetaObject { get { return null; } }
            public object Owner { get { return null; } }
            public int SubObjectsCount { get { return 0; } }
        }

        private class WithComponentInfo : NamedControl, IComponentInfo
        {
            public WithComponentInfo(string name) : base(name, null) { }
            /// <summary>
            /// The setter drops its value; only the getter is read through the wrapper.
            /// </summary>
            string IComponentInfo.Name { get { return ComponentInfoName; } set { } }
        }

        private class WithObjectInfo : NamedControl, IObjectInfo
        {
            public WithObjectInfo(string name) : base(null, name) { }
            string IObjectInfo.Name { get { return ObjectInfoName; } set { } }
        }

        private class WithBothInfos : NamedControl, IComponentInfo, IObjectInfo
        {
            public WithBothInfos(string componentInfoName, string objectInfoName) : base(componentInfoName, objectInfoName) { }
            string IComponentInfo.Name { get { return ComponentInfoName; } set { } }
            string IObjectInfo.Name { get { return ObjectInfoName; } set { } }
        }

        /// <summary>
        /// AcquireServices is given null; none of the fakes reads its argument.
        /// </summary>
        private static void RunLifecycle(RunControlWrapper wrapper, object configuration)
        {
            wrapper.LoadConfiguration(configuration);
            wrapper.AcquireServices(null);
            wrapper.Start();
            wrapper.Stop();
            wrapper.ReleaseServices();
        }

        [Fact]
        public void WithBothControls_EveryCallReachesOnlyTheComponentControl()
        {
            var objectControl = new ObjectControl();
            var componentControl = new ComponentControl();
            var wrapper = new RunControlWrapper(objectControl, componentControl);

            // A ParamStg over an empty document is a configuration the component control's path
            // accepts, unlike the string refused in the third test.
            RunLifecycle(wrapper, new ParamStg(new System.Xml.XmlDocument()));

            Assert.Equal(new[] { "LoadConfiguration", "AcquireServices", "Start", "Stop", "ReleaseServices" }, componentControl.Calls);
            // With both controls present nothing is forwarded to the object control, not even
            // LoadConfiguration.
            Assert.Empty(objectControl.Calls);
            Assert.Same(componentControl, wrapper.Control);
        }

        [Fact]
        public void WithTheObjectControlAlone_EveryCallReachesIt_AndAnyConfigurationIsAccepted()
        {
            var objectControl = new ObjectControl();
            var wrapper = new RunControlWrapper(objectControl, null);

            // A string is accepted because the object control's LoadConfiguration takes any
            // object; it is recorded as "LoadConfiguration plain text".
            RunLifecycle(wrapper, "plain text");

            Assert.Equal(new[] { "LoadConfiguration plain text", "AcquireServices", "Start", "Stop", "ReleaseServices" }, objectControl.Calls);
            Assert.Same(objectControl, wrapper.Control);
        }

        [Fact]
        public void TheComponentControl_RefusesAConfigurationThatIsNoHierarchicalStorage()
        {
            var wrapper = new RunControlWrapper(new ObjectControl(), new ComponentControl());

            // The exception comes from the wrapper's cast before the fake is reached, so
            // ComponentControl records nothing.
            Assert.Throws<InvalidCastException>(() => wrapper.LoadConfiguration("plain text"));
        }

        [Fact]
        public void Name_TriesEachControlWithItsOwnInfoInterfaceFirst()
        {
            // The four lines trace the lookup order: the component control's IComponentInfo
            // ("component info"), then its IObjectInfo ("object info"); with no component control,
            // the object control's IObjectInfo wins over its IComponentInfo ("object's object
            // info"), and its IComponentInfo is used only when it lacks IObjectInfo.
            var objectControl = new WithBothInfos("object's component info", "object's object info");

            Assert.Equal("component info", new RunControlWrapper(objectControl, new WithBothInfos("component info", "object info")).Name);
            Assert.Equal("object info", new RunControlWrapper(objectControl, new WithObjectInfo("object info")).Name);
            Assert.Equal("object's object info", new RunControlWrapper(objectControl, null).Name);
            Assert.Equal("object's component info", new RunControlWrapper(new WithComponentInfo("object's component info"), null).Name);
        }

        [Fact]
        public void Name_FallsBackToTheObjectControl_WhenTheComponentControlHasNoInfo()
        {
            // A component control with neither info interface does not stop the lookup; the object
            // control still names the wrapper, and with no info anywhere Name is null, not an
            // exception.
            Assert.Equal("object info", new RunControlWrapper(new WithObjectInfo("object info"), new ComponentControl()).Name);
            Assert.Null(new RunControlWrapper(new ObjectControl(), new ComponentControl()).Name);
        }

        [Fact]
        public void AWrapperOfTwoNulls_DoesNothing_AndHasNoControlOrName()
        {
            var wrapper = new RunControlWrapper(null, null);

            // With no control the calls do nothing and throw nothing; even the string
            // configuration is not cast.
            RunLifecycle(wrapper, "plain text");

            Assert.Null(wrapper.Control);
            Assert.Null(wrapper.Name);
        }
    }
}
