/*
 * Runs the Material Circularity components through Host in their Steel and Bamboo units: elements
 * and culms are defined, gathered into a stock, matched to members and cut from the stock. Solve
 * stores the component it solved in Last, and Output and AssertWarnedWithoutOutput read it, so
 * they describe the latest Solve. The tests check assignments, total weights and used ratios, that
 * updates return a new stock while the input stock keeps its lengths, and that unusable or
 * impossible inputs warn without output. Culm.Check and StructureEnv are also called directly.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Pug.GUI;
using Pug.Material_Circularity;
using Rhino.Geometry;
using Xunit;

namespace Pug.Tests
{
    public class MaterialCircularityTests
    {
        /// <summary>
        /// Each named value list is set on a freshly placed component before one ComputeData; the
        /// first item of output 0 is returned, or null when it is empty.
        /// </summary>
        static object Solve<T>(string unit, params (string input, object[] values)[] inputs) where T : GH_Component, new()
        {
            var component = Host.Place<T>(unit);
            foreach (var (input, values) in inputs)
            {
                Host.Set(component, input, values);
            }
            component.ComputeData();
            Last = component;
            return Host.Out(component, 0).FirstOrDefault();
        }

        /// <summary>
        /// Static state; xUnit runs the tests of one class one at a time by default, so each test
        /// reads its own latest Solve.
        /// </summary>
        static GH_Component Last;

        static (string, object[]) In(string input, params object[] values) => (input, values);

        static Element_Steel Steel(string crosec, double length, double weight)
        {
            return (Element_Steel)Solve<DefineElement_GUI>("Steel", In("CS", crosec), In("M", "S235"), In("L", length), In("W", weight));
        }

        static Culm Bamboo(int d0, int d1, params object[] nodes)
        {
            return (Culm)Solve<DefineElement_GUI>("Bamboo", In("d0", d0), In("d1", d1), In("t0", 10), In("t1", 6), In("nodes", nodes));
        }

        /// <summary>
        /// A vertical line from the origin, as long as the member.
        /// </summary>
        static Line Along(double length) => new Line(new Point3d(0, 0, 0), new Point3d(0, 0, length));

        // Joints at 0 and 350: the first needs a node up to 50 after it, the second one up to 50 before it.
        static (string, object[])[] Joints(int length) => new[] { In("s", 0, length), In("s0", 0, -50), In("s1", 50, 0) };

        static List<object> Output(int index) => Host.Out(Last, index);

        static void AssertWarnedWithoutOutput()
        {
            Assert.NotEmpty(Last.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(Output(0));
        }

        [Fact]
        public void SteelChainSortsSectionsPicksTheLightestAssignmentAndShortensACopy()
        {
            var elements = new object[] { Steel("IPE200", 5, 3), Steel("IPE100", 4, 1), Steel("IPE200", 6, 3) };
            var stock = (Stock_Steel)Solve<CreateStock_GUI>("Steel", In("E", elements));
            // Output 1 lists each cross-section once, sorted, though IPE200 was given first.
            Assert.Equal(new object[] { "IPE100", "IPE200" }, Output(1));

            // Line 2 needs IPE200; the first assignment found (0, 0, 2) weighs more than 2.5 on IPE100.
            Solve<ValidElements_GUI>("Steel", In("L", Along(2), Along(2.5), Along(3)), In("CS", 0, 0, 1), In("S", stock));
            // Lengths 2 and 3 go to element 0 (IPE200, 5 long, weight 3) and 2.5 to element 1
            // (IPE100, weight 1); element 0 is used up exactly, 2 + 3 = 5.
            Assert.Equal(new object[] { 0, 1, 0 }, Output(0));
            // Total weight is length times weight summed: 6 + 2.5 + 9 = 17.5.
            Assert.Equal(2 * 3 + 2.5 * 1 + 3 * 3, (double)Output(1).Single(), 9);

            var updated = (Stock_Steel)Solve<UpdateStock_GUI>("Steel", In("S", stock), In("L", 2.0, 2.5, 3.0), In("N", 0, 1, 0));
            // Remaining: 5 - 2 - 3 = 0, 4 - 2.5 = 1.5, and element 2 untouched at 6.
            Assert.Equal(new[] { 0, 1.5, 6 }, updated.Elements.Select(e => e.AvailableLength));
            // Ratio of the 7.5 cut to the 5 + 4 = 9 the two used elements had; the input stock
            // below keeps 5, 4 and 6.
            Assert.Equal(7.5 / 9, (double)Output(1).Single(), 9);
            Assert.Equal(new double[] { 5, 4, 6 }, stock.Elements.Select(e => e.AvailableLength));
            Assert.Equal("SteelMember->CroSec:;Length:2", new Member_Steel(0, 1, 2).ToString());
        }

        [Fact]
        public void BambooChainFindsTheCulmsThatTakeAMemberAndCutsItAtTheThickestPlace()
        {
            var culms = new object[] { Bamboo(100, 60, 0, 300, 600, 900, 1200), Bamboo(80, 50, 0, 400, 800) };
            var stock = (Stock_Bamboo)Solve<CreateStock_GUI>("Bamboo", In("E", culms));

            // The joints need nodes 250 to 350 apart (350 - 50 - 50 up to 350); culm 0's nodes are
            // 300 apart, culm 1's 400, so only culm 0 takes the member.
            Solve<ValidElements_GUI>("Bamboo", Joints(350).Append(In("S", stock)).ToArray());
            Assert.Equal(new object[] { 0 }, Output(0));
            // Output 1 holds the member made from the joints, which UpdateStock then takes.
            var member = Output(1).Single();

            var updated = (Stock_Bamboo)Solve<UpdateStock_GUI>("Bamboo", In("S", stock), In("M", member), In("N", 0));
            // Culm 0 narrows from 100 to 60, so the member is cut from its base, 0 to 350, and the
            // ratio is 350 over the 1200 free.
            Assert.Equal(new[] { new Interval(350, 1200) }, updated.Culms[0].Available);
            Assert.Equal(350.0 / 1200, (double)Output(1).Single(), 9);
            Assert.Equal(new[] { new Interval(0, 1200) }, stock.Culms[0].Available);
        }

        [Fact]
        public void InputsThatCannotBeUsedWarn()
        {
            // A culm with a single node at 0 is refused.
            Bamboo(100, 60, 0);
            AssertWarnedWithoutOutput();
            Solve<CreateStock_GUI>("Steel", In("E", Bamboo(100, 60, 0, 300)));
            AssertWarnedWithoutOutput();
            Solve<ValidElements_GUI>("Bamboo", In("S", new Stock_Bamboo(new List<Culm>())), In("s", 0, 350), In("s0", 0), In("s1", 50, 0));
            AssertWarnedWithoutOutput();

            var stock = new Stock_Steel(new List<Element_Steel> { new Element_Steel("S235", "IPE100", 4) });
            // Two lines but one cross-section index; the next update has two lengths but one
            // element index.
            Solve<ValidElements_GUI>("Steel", In("L", Along(3), Along(2)), In("CS", 0), In("S", stock));
            AssertWarnedWithoutOutput();
            Solve<UpdateStock_GUI>("Steel", In("S", stock), In("L", 1.0, 1.0), In("N", 0));
            AssertWarnedWithoutOutput();

            // One section with two weights: the stock still comes out, its sections don't.
            Assert.NotNull(Solve<CreateStock_GUI>("Steel", In("E", Steel("IPE100", 4, 1), Steel("IPE100", 4, 2))));
            Assert.NotEmpty(Last.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(Output(1));
        }

        [Fact]
        public void ImpossibleCasesWarnWithoutOutput()
        {
            var stock = new Stock_Steel(new List<Element_Steel> { new Element_Steel("S235", "IPE100", 4, 1), new Element_Steel("S235", "IPE200", 5, 2) });
            // Both 3-long lines need IPE200, and the one IPE200 is only 5 long.
            Solve<ValidElements_GUI>("Steel", In("L", Along(3), Along(3)), In("CS", 1, 1), In("S", stock));
            AssertWarnedWithoutOutput();
            // No element reaches 6; the longest is 5.
            Solve<ValidElements_GUI>("Steel", In("L", Along(6)), In("CS", 0), In("S", stock));
            AssertWarnedWithoutOutput();
            // 4.5 exceeds the 4 that element 0 has.
            Solve<UpdateStock_GUI>("Steel", In("S", stock), In("L", 4.5), In("N", 0));
            AssertWarnedWithoutOutput();

            var bamboo = new Stock_Bamboo(new List<Culm> { new Culm(100, 60, 10, 6, new List<int> { 0, 300, 600 }) });
            // The member reaches 650, past the culm's end at 600, so no index comes out, though
            // output 1 still gives the member.
            Solve<ValidElements_GUI>("Bamboo", Joints(650).Append(In("S", bamboo)).ToArray());
            Assert.Empty(Output(0));
            var member = Output(1).Single();
            Solve<UpdateStock_GUI>("Bamboo", In("S", bamboo), In("M", member), In("N", 0));
            AssertWarnedWithoutOutput();
            Solve<UpdateStock_GUI_OBSOLETE>("Bamboo", In("S", bamboo), In("M", member), In("N", 0));
            AssertWarnedWithoutOutput();
        }

        [Fact]
        public void UpdatesStartFromTheRemainingLengthsAndNeverChangeTheInputStock()
        {
            var stock = new Stock_Steel(new List<Element_Steel> { new Element_Steel("S235", "IPE100", 5) });
            var once = (Stock_Steel)Solve<UpdateStock_GUI>("Steel", In("S", stock), In("L", 2.0), In("N", 0));
            // The first length fits and the second doesn't: nothing comes out, nothing changes.
            Solve<UpdateStock_GUI>("Steel", In("S", once), In("L", 2.0, 2.0), In("N", 0, 0));
            AssertWarnedWithoutOutput();
            // Starting from once, 1.5 of the remaining 3 is cut, so the ratio is 1.5 / 3 = 0.5.
            var twice = (Stock_Steel)Solve<UpdateStock_GUI>("Steel", In("S", once), In("L", 1.5), In("N", 0));
            Assert.Equal(0.5, (double)Output(1).Single(), 9);
            // Each stock keeps the length it had when made: 5, then 3, then 1.5.
            Assert.Equal(new[] { 5, 3, 1.5 }, new[] { stock, once, twice }.Select(s => s.Elements[0].AvailableLength));

            // Thicker at the tip: the best places are the last free ones.
            var bamboo = new Stock_Bamboo(new List<Culm> { new Culm(60, 100, 10, 6, new List<int> { 0, 300, 600, 900, 1200 }) });
            var member = new Member(0, new List<int> { 0, 350 }, new List<int> { 0, -50 }, new List<int> { 50, 0 });
            // The tip, 850 to 1200, is cut, leaving the single interval 0 to 850.
            var cut = (Stock_Bamboo)Solve<UpdateStock_GUI_OBSOLETE>("Bamboo", In("S", bamboo), In("M", member), In("N", 0));
            // Within 0 to 850 the nodes allow a start of at most 300, so 300 to 650 is cut, two
            // pieces remain and the ratio is 350 / 850.
            var again = (Stock_Bamboo)Solve<UpdateStock_GUI>("Bamboo", In("S", cut), In("M", member), In("N", 0));
            Assert.Equal(350.0 / 850, (double)Output(1).Single(), 9);
            Assert.Equal(new[] { new Interval(0, 300), new Interval(650, 850) }, again.Culms[0].Available);
            Assert.Single(bamboo.Culms[0].Available);
            Assert.Single(cut.Culms[0].Available);

            // With the input named null, the very stock object given comes back.
            Assert.Same(stock, Solve<UpdateStock_GUI_OBSOLETE_2>("Steel", In("null", stock)));
        }

        [Fact]
        public void CheckPlacesEveryJointNearANodeInsideOneFreeInterval()
        {
            // The diameter falls from 100 to 60 over 600, so position 5 has 100 - 40 * 5 / 600,
            // about 99.67.
            var culm = new Culm(100, 60, 10, 6, new List<int> { 0, 300, 600 });
            culm.Available = new List<Interval> { new Interval(0, 305), new Interval(330, 600) };
            var member = new Member(0, new List<int> { 10, 310 }, new List<int> { -10, -10 }, new List<int> { 0, 5 });
            // Joint 0 sits 0..10 after a node, joint 1 up to 10 after or 5 before one; the member takes 300.
            var found = culm.Check(member);
            // Keys 0 to 5 are found, and the value for key 5 is the diameter at position 5.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, found.Select(x => x.Key));
            Assert.Equal(100 - 40 * 5 / 600.0, found[5].Value, 9);
            culm.Available = new List<Interval> { new Interval(2.5, 320) };
            // With the free interval starting at 2.5, the first key found is 3.
            Assert.Equal(3, culm.Check(member).First().Key);
        }

        [Fact]
        public void StructureEnvGoesOnToTheNextMemberWhenNoCulmTakesTheCurrentOne()
        {
            var culms = new List<Culm> { new Culm(100, 60, 10, 6, new List<int> { 0, 300, 600 }), new Culm(100, 60, 10, 6, new List<int> { 0, 300, 600 }) };
            var tooLong = new Member(0, new List<int> { 0, 700 }, new List<int> { 0, -50 }, new List<int> { 50, 0 });
            var fits = new Member(1, new List<int> { 0, 350 }, new List<int> { 0, -50 }, new List<int> { 50, 0 });
            // No 600-long culm takes the 700-long member, so find_next_state passes it by; done
            // stays false and Move reads 2.
            var env = new StructureEnv(culms, new List<Member> { tooLong, fits }, 10);
            bool done = false;
            double reward = 0;
            Assert.Equal(new[] { 1, 0, 0, 0 }, env.find_next_state(ref done, ref reward));
            Assert.False(done);
            Assert.Equal(2, env.Move);
        }
    }
}
