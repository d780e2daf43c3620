/*
 * Uses Host to place Pug components in fresh Grasshopper documents, set their inputs, solve them
 * with ComputeData, and check outputs and runtime messages. The cases cover RandomNumber's range,
 * the warning for a required input left empty, an empty GH_Pug's text, the Pug formatter refusing
 * a serialized List<int>, SleepThread's delay, and input order and defaults after a switcher
 * component changes unit.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Grasshopper.Kernel;
using Pug.GUI;
using Pug.Neural_Networks;
using Pug.Utilities;
using Xunit;

namespace Pug.Tests
{
    public class HostTests
    {
        [Fact]
        public void RandomNumberGivesEveryValueFromMinToMax()
        {
            var random = Host.Place<RandomNumber_GUI>();
            Host.Set(random, "Min", 1);
            Host.Set(random, "Max", 6);
            Host.Set(random, "Seed", 0);
            var seen = new HashSet<object>();
            // Two hundred solutions with unchanged inputs and Seed 0 must between them give all
            // six values, so Min and Max are both reachable and results vary between solutions.
            for (int i = 0; i < 200; i++)
            {
                random.ComputeData();
                Assert.Empty(Host.Problems(random));
                seen.Add(Host.Out(random, 0).Single());
            }
            Assert.Equal(new object[] { 1, 2, 3, 4, 5, 6 }, seen.OrderBy(x => x));
        }

        [Fact]
        public void RequiredInputLeftEmptyWarnsAndIsNotSolved()
        {
            var random = Host.Place<RandomNumber_GUI>();
            Host.Set(random, "Min", 1);
            Host.Set(random, "Seed", 0);
            random.ComputeData();
            // With Max unset, Grasshopper's own collection warning is the only warning and output
            // 0 stays empty.
            Assert.Equal(new[] { "Input parameter Max failed to collect data" }, random.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(Host.Out(random, 0));
        }

        [Fact]
        public void EmptyPugWrapperReadsNullAndTheFormatterRefusesOtherAssemblies()
        {
            Assert.Equal("Null", new GH_Pug().ToString());
            var stream = new MemoryStream();
            // A plain BinaryFormatter writes the stream; only the reading side uses the Pug
            // formatter.
            new BinaryFormatter().Serialize(stream, new List<int> { 1 });
            stream.Position = 0;
            Assert.Throws<SerializationException>(() => PugSerializer.GetInstance().Formatter.Deserialize(stream));
        }

        [Fact]
        public void SleepThreadWaitsTheGivenTime()
        {
            var sleep = Host.Place<SleepThread_GUI>();
            Host.Set(sleep, "Trigger", true);
            Host.Set(sleep, "Time", 300);
            var watch = Stopwatch.StartNew();
            sleep.ComputeData();
            Assert.Empty(Host.Problems(sleep));
            // ComputeData returns only after the sleep, so at least the 300 ms given must pass.
            Assert.InRange(watch.ElapsedMilliseconds, 300, 5000);
        }

        [Fact]
        public void SwitchingUnitsReplacesTheUnitParamsAfterTheComponentsOwn()
        {
            // The component's own Agent input comes first; unit input 8 (Batch Size) is index 9
            // and holds its registered default.
            var memory = Host.Place<DQN_ReplayMemory_GUI>();
            // CollectData moves registered defaults into VolatileData, where index 9 is read,
            // without solving.
            memory.CollectData();
            Assert.Equal("Agent", memory.Params.Input[0].Name);
            Assert.Equal("State", memory.Params.Input[1].Name);
            Assert.Equal(new object[] { 20 }, memory.Params.Input[9].VolatileData.AllData(true).Select(g => g.ScriptVariable()));

            var layer = Host.Place<Layer_GUI>();
            Assert.Equal(new[] { "Shape" }, layer.Params.Input.Select(p => p.Name));
            layer.SwitchUnit("Dense Layer");
            // Two inputs share the name Values, so only an index tells them apart; Parent's name
            // ends in a space, which Host.Input trims when matching.
            Assert.Equal(new[] { "Parent ", "Size", "Activator", "Kernel initializer", "Values", "Bias initializer", "Values" }, layer.Params.Input.Select(p => p.Name));
            layer.SwitchUnit("Input Layer");
            Host.Set(layer, "Shape", 28, 28);
            layer.ComputeData();
            Assert.Empty(Host.Problems(layer));
            Assert.IsType<InputLayer>(Host.Out(layer, 0).Single());
        }
    }
}
