/*
 * Evaluates selector strings with the Match engine against one fixed set of message properties,
 * and checks two layout rules of the JMF message format. Eval parses a selector, requires a valid
 * tree and evaluates it, returning true, false or null, where null is the unknown result of
 * SQL-style three-valued logic. Props supplies values by name and null for any name it lacks. The
 * JMF tests build schemas from text with JSParser and compare encoded lengths or decoded values.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Tools;
using IBM.XMS.Match;
using Xunit;

namespace Tests
{
    // The selector rules of the Match engine that the V6 path evaluates in the client.
    public class SelectorTests
    {
        /// <summary>
        /// Values are looked up by the identifier's name alone; ignoreType has no effect. A name
        /// that is absent yields null, which the engine treats as a missing property.
        /// </summary>
        private class Props : IMatchSpaceKey
        {
            private readonly Dictionary<string, object> values_;
            public Props(Dictionary<string, object> values) { values_ = values; }
            public object GetIdentifierValue(Identifier id, bool ignoreType)
            {
                object v;
                return values_.TryGetValue(id.Name, out v) ? v : null;
            }
        }

        /// <summary>
        /// Shared across tests and never changed. Any name not listed here, such as missing, reads
        /// as null.
        /// </summary>
        private static readonly Props Msg = new Props(new Dictionary<string, object> {
            { "colour", "blue" }, { "size", 7 }, { "weight", 2.5 }, { "code", "A_1%" }, { "flag", true } });

        private static object Eval(string selector)
        {
            // The parse result is checked before evaluation, so a malformed selector fails here
            // with the INVALID type rather than during evaluation.
            ISelector tree = Matching.Instance.PrimeMatchParser(null, selector, true).Selector;
            Assert.NotEqual(SelectorConstants.INVALID, tree.Type);
            return Matching.Evaluator.Eval(tree, Msg, Matching.Instance.CreateEvalCache(), false);
        }

        [Theory]
        [InlineData("size = 7 AND colour = 'blue'", true)]
        [InlineData("size <> 7 OR colour <> 'blue'", false)]
        [InlineData("size > 6 AND size < 8 AND size >= 7 AND size <= 7", true)]
        [InlineData("size * 2 + 1 = 15 AND weight / 2 = 1.25 AND -size = -7", true)]
        [InlineData("NOT flag", false)]
        public void OperatorsAndArithmetic(string selector, bool expected)
        {
            // Worked case for size 7 and weight 2.5: size * 2 + 1 is 15, weight / 2 is 1.25 and
            // -size is -7, so the arithmetic row is true. NOT flag is false because flag is true.
            Assert.Equal(expected, Eval(selector));
        }

        [Theory]
        [InlineData("colour LIKE 'bl%'", true)]
        [InlineData("colour LIKE '_lu_'", true)]
        [InlineData("colour LIKE 'b_e'", false)]
        [InlineData("code LIKE 'A\\_1\\%' ESCAPE '\\'", true)]
        [InlineData("colour LIKE 'b\\_ue' ESCAPE '\\'", false)]
        [InlineData("colour NOT LIKE '%e'", false)]
        [InlineData("colour LIKE '%lu%'", true)]
        [InlineData("colour NOT LIKE '%u%'", false)]
        public void LikeWithEscape(string selector, bool expected)
        {
            // In LIKE, _ matches one character and % matches any run. So '_lu_' fits the four
            // letters of blue, but 'b_e' needs exactly three. With ESCAPE '\\', an escaped _ or %
            // matches only itself: code A_1% matches, and 'b\\_ue' fails at the l.
            Assert.Equal(expected, Eval(selector));
        }

        [Theory]
        [InlineData("colour IN ('red', 'blue')", true)]
        [InlineData("colour NOT IN ('red', 'green')", true)]
        [InlineData("size BETWEEN 5 AND 7", true)]
        [InlineData("weight NOT BETWEEN 1 AND 3", false)]
        public void InAndBetween(string selector, bool expected)
        {
            // size 7 lies inside 5 to 7 inclusive, and weight 2.5 lies inside 1 to 3, so the NOT
            // BETWEEN row is false.
            Assert.Equal(expected, Eval(selector));
        }

        [Fact]
        public void IsNullAndUnknown()
        {
            Assert.Equal(true, Eval("missing IS NULL AND colour IS NOT NULL"));
            // A comparison with a missing property is unknown: neither it nor its NOT selects.
            Assert.Null(Eval("missing = 3"));
            Assert.Null(Eval("NOT (missing = 3)"));
            // Unknown AND false is false, because a known false operand decides the result.
            Assert.Equal(false, Eval("missing = 3 AND FALSE"));
            // A boolean used as a number is unknown too, not an error.
            Assert.Null(Eval("flag + 1 = 2"));
            Assert.Null(Eval("-flag = 1"));
        }

        [Fact]
        public void AndOrOfAStringOrNumberIsUnknown()
        {
            // A string or a number used as a boolean operand yields null rather than an error.
            Assert.Null(Eval("colour AND TRUE"));
            Assert.Null(Eval("size OR FALSE"));
        }

        [Fact]
        public void AndBindsTighterThanOr()
        {
            // AND groups first, so the first line is true OR (false AND false), which is true.
            // With the parentheses the second line is true AND false, which is false.
            Assert.Equal(true, Eval("colour = 'blue' OR size = 1 AND size = 2"));
            Assert.Equal(false, Eval("(colour = 'blue' OR size = 1) AND size = 2"));
        }

        [Fact]
        public void NumericValueOfAHighByteConvertsBackToTheByte()
        {
            // 200 is above 127, the largest signed byte value, so the round trip must return the
            // unsigned byte 200 unchanged.
            Assert.Equal((byte)200, new IBM.XMS.Util.NumericValue((System.IConvertible)(byte)200).ToByte(null));
        }

        // JMF, the message format: a schema boxed in a list is laid out as a tuple box or as a plain message.
        private static JMFType JmfType(string text) => JSParser.Parse(new StringReader(text));

        /// <summary>
        /// Measures a plain message built from the boxed schema of the list item's tuple type. With
        /// boxFirst, a tuple box is first created through the root's list and its length computed,
        /// so whatever layout that box sets up exists before the plain message is measured.
        /// </summary>
        private static int PlainLengthOfTheTupleBoxSchema(bool boxFirst)
        {
            var reg = JMFRegistryFactory.Instance;
            var type = (JMFTupleType)JmfType("root: [ id: int, items: *( [ n: int, s: string ] )* ]");
            JMFMessage root = reg.NewMessage(reg.CreateDMFSchema(type));
            if (boxFirst)
            {
                root.SetValue(1, new int[] { 1 });
                var box = (JMFMessage)((IList)root.GetValue(1))[0];
                box.SetValue(1, "x");
                Assert.True(box.DMFEncodedLength > 0);
            }
            JMFMessage plain = reg.NewMessage(((JMFTupleType)((JMFRepeatedType)type.GetField(1)).ItemType).Boxed);
            plain.SetInt(0, 1);
            plain.SetValue(1, "x");
            return plain.DMFEncodedLength;
        }

        [Fact]
        public void JmfPlainAndTupleBoxMessagesOfOneSchemaKeepTheirOwnLayouts()
        {
            // Equal lengths show that creating and sizing a tuple box first leaves the plain
            // message's layout unchanged.
            Assert.Equal(PlainLengthOfTheTupleBoxSchema(false), PlainLengthOfTheTupleBoxSchema(true));
        }

        [Fact]
        public void JmfListOfVariantsDecodesWithAnotherCopyOfItsSchema()
        {
            const string text = "root: [ id: int, items: *( { a: [ n: int, s: string ] | b: [ f: int ] } )* ]";
            var reg = JMFRegistryFactory.Instance;
            // The decoder later gets a second schema parsed from the same text, so decoding cannot
            // rely on state held in this schema object.
            JMFMessage m = reg.NewMessage(reg.CreateJMFSchema(JmfType(text)));
            m.SetInt(0, 7);
            m.SetValue(5, new int[] { 0, 0 });   // case a for both items
            m.SetValue(2, new int[] { 1, 2 });
            m.SetValue(3, new string[] { "x", "yy" });
            // The buffer is sized exactly to EncodedLength, and the whole message is written
            // starting at offset 0.
            byte[] bytes = new byte[m.EncodedLength];
            m.ToByteArray(bytes, 0, bytes.Length);

            JMFMessage d = reg.Decode(reg.CreateJMFSchema(JmfType(text)), bytes, 0, bytes.Length);
            // The values set at fields 2 and 3 must come back from the decoded copy unchanged and
            // in order.
            Assert.Equal(new object[] { 1, 2 }, ((IEnumerable)d.GetValue(2)).Cast<object>());
            Assert.Equal(new object[] { "x", "yy" }, ((IEnumerable)d.GetValue(3)).Cast<object>());
        }

        [Theory]
        [InlineData("size = ")]
        [InlineData("colour LIKE 'x' ESCAPE 'ab'")]
        [InlineData("(size = 7")]
        [InlineData("size + 'a' = 3")]
        [InlineData("colour > 'a'")]
        [InlineData("size = 7 #")]
        public void MalformedSelectorRejected(string selector)
        {
            // Each row must be rejected at parse time: an incomplete comparison, a two-character
            // escape, an unclosed parenthesis, a string used in arithmetic, an ordering comparison
            // on strings, and a stray character.
            Assert.Equal(SelectorConstants.INVALID,
                         Matching.Instance.PrimeMatchParser(null, selector, true).Selector.Type);
        }
    }
}
