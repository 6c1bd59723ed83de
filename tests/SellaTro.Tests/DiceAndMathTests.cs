/*
 * Checks dice phrases from parsing through to totals, and checks the arithmetic parser. The parser
 * tests use CS_DiceParser alone. The rolling tests assemble the tray, canvas, dialogs, data and
 * random service with Roller, call DoRoll, and advance engine time until the callback has
 * delivered its total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaTro.Dice;
using SellaTro.Utilities;
using UnityEngine;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>Dice phrases (CS_DiceParser), rolling them (CS_UtilitiesRolling on CS_DiceTray) and arithmetic (CS_UtilitiesMathParser).</summary>
    public class DiceAndMathTests
    {
        public DiceAndMathTests() => Engine.Reset();

        [Fact]
        public void DiceParser_ReadsKeepDropAndExplodeOptions()
        {
            // The "+2" is moved out to ParametersModifier and the dice part is rebuilt as
            // "3d6!kh1". A single "!" explodes each die on its top face, 6.
            CS_DiceParser.PhraseValidator each = new CS_DiceParser().RollNew("3d6!+2kh1")[0];
            Assert.Equal((3, 6, 1, "+2", "3d6!kh1"), (each.Qty, each.Dice, each.KeepHighest, each.ParametersModifier, each.ParametersDice));
            Assert.True(each.DoExplodeEachDice && !each.DoExplodeAllDice && each.ExplodeQtyEachDice > 0);
            Assert.Equal(new List<int> { 6 }, each.ExplodeOn);

            // An upper-case D is accepted, "!!" explodes all dice, and ">9" on a d10 gives the
            // faces 9 and 10.
            CS_DiceParser.PhraseValidator all = new CS_DiceParser().RollNew("5D10kl3dl1dh2!!>9")[0];
            Assert.Equal((3, 1, 2), (all.KeepLowest, all.RemoveLowest, all.RemoveHighest));
            Assert.True(all.DoExplodeAllDice && all.ExplodeQtyAllDice > 0);
            Assert.Equal(new List<int> { 9, 10 }, all.ExplodeOn);
        }

        [Fact]
        public void DiceParser_SplitsTermsSoTheTrayTotalsThemInOrder()
        {
            // "+2" after a "*" term becomes a term of its own, so (1d6 * 1d4) + 2 and not 1d6 * (1d4 + 2).
            List<CS_DiceParser.PhraseValidator> terms = new CS_DiceParser().RollNew("1d6*d4+2");
            Assert.Equal(new[] { '+', '*', '+' }, terms.ConvertAll(x => x.PhraseOperator).ToArray());
            Assert.Equal(("1d4", 0, "+2"), (terms[1].DicePhrase, terms[2].Dice, terms[2].ParametersModifier));

            // Made-up results: 5 for the d6, 3 for the d4 and 0 for the constant term. Starting
            // from 0, the tray applies +5, then *3, then +2, giving 15 + 2 = 17; grouping as 5 *
            // (3 + 2) would give 25.
            int[] rolled = { 5, 3, 0 };
            var results = new CS_DiceParser.DiceResults[terms.Count];
            for (int i = 0; i < terms.Count; i++)
                results[i] = new CS_DiceParser.DiceResults { FullPhrase = terms[i].FullPhrase, ModifierPhrase = terms[i].ParametersModifier, PhraseOperator = terms[i].PhraseOperator, Results = rolled[i] };

            var tray = new GameObject("DiceTray").AddComponent<CS_DiceTray>();
            // The header joins each term's phrase, in parentheses, with its operator.
            tray.GetDisplayResultsHeader(results, true, out string header, out int total);
            Assert.Equal(17, total);
            Assert.Contains("(1d6)*(d4)+(2)", header);
        }

        [Fact]
        public void DiceParser_RejectsInvalidPhrases()
        {
            // Bad syntax, no dice, zero dice or sides, keep 0, explode faces the die lacks, unbalanced bracket, trailing operator.
            foreach (string phrase in new[] { "3x6", "5+3", "0d6", "d0", "4d6kh0", "1d6!>7", "1d6)+(2", "1d6+" })
                Assert.Empty(new CS_DiceParser().RollNew(phrase));
        }

        // The dice tray, dialogs, data and random service of the global prefabs; dice are rolled without physics.
        static CS_UtilitiesRolling Roller()
        {
            var tray = new GameObject("DiceTray").AddComponent<CS_DiceTray>();
            Engine.FillSerializedFields(tray);
            tray.Materials = new[] { new Material() };
            new GameObject("GlobalCanvas").AddComponent<CS_GlobalCanvas>();
            Engine.FillSerializedFields(new GameObject("Dialogs").AddComponent<CS_DialogModule>());
            Engine.FillSerializedFields(new GameObject("GlobalData").AddComponent<CS_GlobalData>());
            new GameObject("TrueRandom").AddComponent<CS_UtilitiesTrueRandom>();
            return new GameObject("Rolling").AddComponent<CS_UtilitiesRolling>();
        }

        [Fact]
        public void DoRoll_TotalsTheKeptDiceWithTheModifier()
        {
            CS_UtilitiesRolling roller = Roller();
            // Seeds Unity's generator before the roll.
            UnityEngine.Random.InitState(7);
            (int total, string reason, string breakdown) got = (-1, null, null);
            // The callback copies the total, reason and breakdown out; RunSeconds then gives the
            // roll time to finish and call back.
            roller.DoRoll("Strength Check", "4d6kh3+2", _RetValIsReason: true, _Callback: (total, reason, header, breakdown) => got = (total, reason, breakdown));
            Engine.RunSeconds(3);

            // The lowest face is greyed out and left out of the total.
            string[] faces = got.breakdown.Split(',').Select(x => x.Trim()).ToArray();
            Assert.Equal(4, faces.Length);
            Assert.Single(faces, x => x.StartsWith("<color=grey>"));
            // The three plain faces plus 2 make the total, so it lies between 3 + 2 = 5 and 18 + 2
            // = 20.
            Assert.Equal(faces.Where(x => !x.StartsWith("<")).Sum(int.Parse) + 2, got.total);
            Assert.InRange(got.total, 5, 20);
            Assert.Equal("Strength Check", got.reason);
        }

        [Fact]
        public void DoRoll_RollsEachRequestAfterTheLastAndDividesByZeroToZero()
        {
            CS_UtilitiesRolling roller = Roller();
            var totals = new List<int>();
            // Each request gets three seconds before the next is made, and both callbacks must
            // arrive. The division by zero in the second phrase makes its total 0.
            foreach (string phrase in new[] { "1d6", "1d6*1d4/0" })
            {
                roller.DoRoll("Roll", phrase, _Callback: (total, reason, header, breakdown) => totals.Add(total));
                Engine.RunSeconds(3);
            }
            Assert.Equal(2, totals.Count);
            Assert.InRange(totals[0], 1, 6);
            Assert.Equal(0, totals[1]);
        }

        [Fact]
        public void DoRoll_ReportsAnInvalidPhraseAndCallsBackWithZero()
        {
            int total = -1;
            Roller().DoRoll("Attack", "2x6", _Callback: (t, reason, header, breakdown) => total = t);
            // A single step is enough: the invalid phrase is answered at once with 0 and with a
            // dialog text quoting it.
            Engine.Step();
            Assert.Equal(0, total);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>(), x => x.text.Contains("\"2x6\" is not a dice phrase"));
        }

        [Fact]
        public void MathParser_AppliesPrecedenceAndParentheses()
        {
            var parser = new CS_UtilitiesMathParser();
            // Multiplication binds first (2 + 12 = 14), subtraction runs left to right ((8 − 2) −
            // 1 = 5), a leading minus is accepted, and 7/2 keeps its fraction, 3.5.
            Assert.Equal((14d, 20d, 5d, -2d, 3.5d), (parser.Parse("2+3*4", false), parser.Parse("(2+3)*4", false), parser.Parse("8-2-1", false), parser.Parse("-3+1", false), parser.Parse("7/2", false)));
            // A phrase without dice is evaluated as plain arithmetic, and its trailing term comes
            // back as the modifier "+2".
            Assert.Equal(9, new CS_DiceParser().GetRollResults("7+2", out string modifier));
            Assert.Equal("+2", modifier);
        }

        [Fact]
        public void MathParser_RejectsMalformedOrGivesZeroWhenAsked()
        {
            var parser = new CS_UtilitiesMathParser();
            // With the second argument false, an open parenthesis and a division by zero throw
            // FormatException; with true, an unknown symbol yields 0 instead.
            Assert.Throws<FormatException>(() => parser.Parse("2*(3", false));
            Assert.Throws<FormatException>(() => parser.Parse("1/0", false));
            Assert.Equal(0d, parser.Parse("2+x", true));
        }
    }
}
