using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Events;

namespace SellaTro.Dice
{
    /// <summary>
    /// Reads a dice phrase such as "d20+5", "3d6!kh2+2" or "2d8+1d6-1" into one PhraseValidator
    /// per dice term, for the dice tray to roll and total.
    /// A dice term is [count]d(sides|%), followed by any of:
    ///   kh[n] / kl[n]  keep the n highest / lowest dice (n is 1 when left out)
    ///   dh[n] / dl[n]  drop the n highest / lowest dice
    ///   !              a die showing its highest face (or a face picked by >n, <n or =n) is rolled
    ///                  again, up to ExplodeLimit times per die
    ///   !!             the same, with ExplodeLimit rolls shared by all the dice of the term
    /// Numbers and bracketed arithmetic are modifiers: "+2" or "*(1+1)" after a term belong to it,
    /// and options written after a modifier ("3d6+2kh1") still apply to the term's dice. A
    /// modifier that cannot join the term before it without changing the arithmetic (a "+2" after
    /// a "*1d4" term, or a leading "5") becomes a term of its own with no dice.
    /// </summary>
    public class CS_DiceParser
    {
        public const int ExplodeLimit = 10;

        private const string OptionsPattern = @"(?:[kd][hl]\d*|!!?(?:[<>=]\d+)?)*";
        private static readonly Regex DiceTerm = new Regex(@"^(\d*)d(\d+|%)(" + OptionsPattern + ")$", RegexOptions.IgnoreCase);
        private static readonly Regex ModifierTerm = new Regex(@"^(.*?)(" + OptionsPattern + ")$", RegexOptions.IgnoreCase);
        private static readonly Regex Option = new Regex(@"([kd][hl])(\d*)|(!!?)(?:([<>=])(\d+))?", RegexOptions.IgnoreCase);

        /// <summary>
        /// One term of a phrase: the dice to roll, what to keep, drop or roll again, its modifier
        /// and the operator that joins it to the terms before it.
        /// </summary>
        public class PhraseValidator
        {
            /// <summary>
            /// Cleared by the dice tray for every roll and handed on with the results; when set,
            /// the caller leaves the total out of the header.
            /// </summary>
            public static bool SuppressTotal = false;

            public int Qty = 0;
            /// <summary>
            /// Number of sides; 0 for a term that is only a modifier.
            /// </summary>
            public int Dice = 0;
            public int DiceModelID = 0;
            public int DiceMaterialID = 0;

            public int KeepHighest = 0;
            public int KeepLowest = 0;
            public int RemoveHighest = 0;
            public int RemoveLowest = 0;

            public bool DoExplodeEachDice = false;
            public int ExplodeQtyEachDice = 0;
            public bool DoExplodeAllDice = false;
            public int ExplodeQtyAllDice = 0;
            public List<int> ExplodeOn = new List<int>();

            /// <summary>
            /// "3d6" for "3d6!kh2+2".
            /// </summary>
            public string DicePhrase = "";
            /// <summary>
            /// "3d6!kh2" for "3d6!kh2+2": the dice with their options, empty for a modifier term.
            /// </summary>
            public string ParametersDice = "";
            /// <summary>
            /// "+2" for "3d6!kh2+2"; it is appended to the rolled total and evaluated.
            /// </summary>
            public string ParametersModifier = "";
            public string FullPhrase = "";
            public char PhraseOperator = '+';

            /// <summary>
            /// Asks for a dice phrase, starting from _CurrentPhrase, until a valid one is given
            /// (an invalid one is reported and asked again) or the dialog is cancelled, which
            /// hands back null.
            /// </summary>
            public void GetDiceString(string _CurrentPhrase, string _ButtonText, UnityAction<string> _Result)
            {
                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Dice Phrase (e.g. 2d6+3, 4d6kh3, 1d10!)", _CurrentPhrase);
                _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { _Result?.Invoke(null); });
                _ModalPanelDetails.Button2Details = new EventButtonDetails(_ButtonText, () => { }, (_Phrase) =>
                {
                    if (new CS_DiceParser().RollNew(_Phrase).Count > 0) { _Result?.Invoke(_Phrase); }
                    else
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox($"\"{_Phrase}\" is not a dice phrase.");
                        GetDiceString(_Phrase, _ButtonText, _Result);
                    }
                }, true);

                CS_DialogModule.DialogController.GetInput(_ModalPanelDetails, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.SingleLine);
            }
        }

        /// <summary>
        /// The outcome of one term after rolling, filled in by the dice tray.
        /// </summary>
        public class DiceResults
        {
            public string DicePhrase;
            public string FullPhrase;
            public string ModifierPhrase;
            public CS_Dice.ENUM_DiceType DiceType;
            public char PhraseOperator;
            public int Qty;
            public int Results;
        }

        /// <summary>
        /// Splits _Phrase into its terms. An invalid phrase, or one without any dice, gives an
        /// empty list.
        /// </summary>
        public List<PhraseValidator> RollNew(string _Phrase)
        {
            List<PhraseValidator> _Phrases = new List<PhraseValidator>();
            List<(char, string)> _Terms = SplitTerms(Regex.Replace(_Phrase ?? "", @"\s", "").ToLowerInvariant());
            if (_Terms == null) return _Phrases;

            CS_UtilitiesMathParser _MathParser = new CS_UtilitiesMathParser();
            PhraseValidator _Current = null;
            try
            {
                foreach ((char _Operator, string _Text) in _Terms)
                {
                    Match _Dice = DiceTerm.Match(_Text);
                    if (_Dice.Success)
                    {
                        _Current = new PhraseValidator
                        {
                            PhraseOperator = _Operator,
                            Qty = _Dice.Groups[1].Value == "" ? 1 : int.Parse(_Dice.Groups[1].Value),
                            Dice = _Dice.Groups[2].Value == "%" ? 100 : int.Parse(_Dice.Groups[2].Value),
                            FullPhrase = _Text
                        };
                        if (_Current.Qty < 1 || _Current.Dice < 1) return new List<PhraseValidator>();
                        _Current.DicePhrase = $"{_Current.Qty}d{_Current.Dice}";
                        _Current.ParametersDice = _Current.DicePhrase;
                        if (!ApplyOptions(_Current, _Dice.Groups[3].Value)) return new List<PhraseValidator>();
                        _Phrases.Add(_Current);
                        continue;
                    }

                    Match _Modifier = ModifierTerm.Match(_Text);
                    string _Arithmetic = _Modifier.Groups[1].Value;
                    string _Options = _Modifier.Groups[2].Value;
                    _MathParser.Parse(_Arithmetic, false);

                    // "*"/"/" join a "+"/"-" term and "+"/"-" join a "+" term; anything else
                    // would be worked out in the wrong order, so it starts a term of its own.
                    bool _Joins = _Current != null && (_Operator == '*' || _Operator == '/' ? _Current.PhraseOperator == '+' || _Current.PhraseOperator == '-' : _Current.PhraseOperator == '+');
                    if (_Joins)
                    {
                        _Current.ParametersModifier += _Operator + _Arithmetic;
                        _Current.FullPhrase += _Operator + _Text;
                    }
                    else
                    {
                        _Current = new PhraseValidator { PhraseOperator = _Operator, ParametersModifier = "+" + _Arithmetic, FullPhrase = _Text };
                        _Phrases.Add(_Current);
                    }

                    if (_Options.Length > 0 && (_Current.Dice == 0 || !ApplyOptions(_Current, _Options))) return new List<PhraseValidator>();
                }
            }
            catch (FormatException) { return new List<PhraseValidator>(); }
            catch (OverflowException) { return new List<PhraseValidator>(); }

            return _Phrases.Exists(x => x.Dice > 0) ? _Phrases : new List<PhraseValidator>();
        }

        /// <summary>
        /// Evaluates a rolled total with its modifier, e.g. "7+2" gives 9 and _ModifierPortion
        /// "+2". Fractions are rounded down.
        /// </summary>
        public int GetRollResults(string _Expression, out string _ModifierPortion)
        {
            _Expression = _Expression ?? "";
            Match _Rolled = Regex.Match(_Expression, @"^-?\d+");
            _ModifierPortion = _Expression.Substring(_Rolled.Length);
            return Convert.ToInt32(Math.Floor(new CS_UtilitiesMathParser().Parse(_Expression, true)));
        }

        /// <summary>
        /// Splits at + - * / outside brackets. A sign at the start is the first term's operator;
        /// a sign straight after an operator belongs to the number that follows. Unbalanced
        /// brackets or an empty term give null.
        /// </summary>
        private static List<(char, string)> SplitTerms(string _Phrase)
        {
            List<(char, string)> _Terms = new List<(char, string)>();
            char _Operator = '+';
            int _Start = 0;
            int _Depth = 0;

            if (_Phrase.StartsWith("+") || _Phrase.StartsWith("-")) { _Operator = _Phrase[0]; _Start = 1; }

            for (int i = _Start; i <= _Phrase.Length; i++)
            {
                char _Char = i < _Phrase.Length ? _Phrase[i] : '\0';
                if (_Char == '(') _Depth++;
                else if (_Char == ')' && --_Depth < 0) return null;
                else if (_Depth == 0 && (_Char == '\0' || (("+-*/".IndexOf(_Char) >= 0) && i > _Start)))
                {
                    if (i == _Start) return null;
                    _Terms.Add((_Operator, _Phrase.Substring(_Start, i - _Start)));
                    _Operator = _Char;
                    _Start = i + 1;
                }
            }

            return _Depth == 0 ? _Terms : null;
        }

        /// <summary>
        /// Applies keep/drop/explode options such as "kh2!>5" to a dice term; false when one of
        /// them cannot apply (a count of 0, or explode faces the die does not have).
        /// </summary>
        private static bool ApplyOptions(PhraseValidator _Phrase, string _Options)
        {
            foreach (Match _Option in Option.Matches(_Options))
            {
                if (_Option.Groups[1].Success)
                {
                    int _Count = _Option.Groups[2].Value == "" ? 1 : int.Parse(_Option.Groups[2].Value);
                    if (_Count < 1) return false;
                    switch (_Option.Groups[1].Value)
                    {
                        case "kh": _Phrase.KeepHighest = _Count; break;
                        case "kl": _Phrase.KeepLowest = _Count; break;
                        case "dh": _Phrase.RemoveHighest = _Count; break;
                        default: _Phrase.RemoveLowest = _Count; break;
                    }
                }
                else
                {
                    if (_Option.Groups[3].Value == "!!") { _Phrase.DoExplodeAllDice = true; _Phrase.ExplodeQtyAllDice = ExplodeLimit; }
                    else { _Phrase.DoExplodeEachDice = true; _Phrase.ExplodeQtyEachDice = ExplodeLimit; }

                    int _Face = _Option.Groups[5].Success ? int.Parse(_Option.Groups[5].Value) : _Phrase.Dice;
                    string _Compare = _Option.Groups[4].Success ? _Option.Groups[4].Value : "=";
                    _Phrase.ExplodeOn.Clear();
                    for (int _Side = 1; _Side <= _Phrase.Dice; _Side++)
                    {
                        if ((_Compare == "=" && _Side == _Face) || (_Compare == ">" && _Side >= _Face) || (_Compare == "<" && _Side <= _Face)) _Phrase.ExplodeOn.Add(_Side);
                    }
                    if (_Phrase.ExplodeOn.Count == 0) return false;
                }
                _Phrase.ParametersDice += _Option.Value;
            }
            return true;
        }
    }
}
