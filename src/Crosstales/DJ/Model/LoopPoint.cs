/*
 * Describes a loop region by a start and an end, each held as seconds, as a fraction of the track
 * and as a sample index, plus a PointMode value. The two fractions are bounded separately, start
 * to 0..0.999 and end to 0.001..1, by inspector Range attributes and by clamping setters, so start
 * can never reach 1 and end can never reach 0. The setters do not compare start with end. ToString
 * lists all seven values and Equals compares them, floats within 0.0001.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.DJ.Model.Enum;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Model
{
    /// <summary>Model for the loop point.</summary>
    [Serializable]
    public class LoopPoint
    {
        #region Variables

        /// <summary>
        /// Stored and reported only; no code in this class uses it to pick between the seconds,
        /// percent and sample fields.
        /// </summary>
        [Tooltip("Mode for the loop (default: SECONDS).")] public PointMode Mode = PointMode.SECONDS;

        [Header("Seconds")] [Tooltip("The start position of the loop in seconds.")] public float StartTimePosition = 1f;

        [Tooltip("The end position of the loop in seconds.")] public float EndTimePosition = 2f;

        /// <summary>
        /// Data serialized under the name StartPosition still loads into this private field.
        /// </summary>
        [FormerlySerializedAs("StartPosition")] [Header("Percent")] [Tooltip("The start position of the loop in percent."), Range(0f, 0.999f), SerializeField]
        private float startPosition = 0.1f;

        [FormerlySerializedAs("EndPosition")] [Tooltip("The end position of the loop in percent."), Range(0.001f, 1f), SerializeField]
        private float endPosition = 0.2f;

        [Header("Samples")] [Tooltip("The start position of the loop in samples.")] public int StartSamplePosition = 10000;

        [Tooltip("The end position of the loop in samples.")] public int EndSamplePosition = 200000;

        #endregion


        #region Properties

        /// <summary>The start position of the loop in percent.</summary>
        public float StartPosition
        {
            get => startPosition;
            // Example: setting 1 stores 0.999 and setting -0.5 stores 0.
            set => startPosition = Mathf.Clamp(value, 0f, 0.999f);
        }

        /// <summary>The end position of the loop in percent.</summary>
        public float EndPosition
        {
            get => endPosition;
            // Example: setting 0 stores 0.001 and setting 2 stores 1.
            set => endPosition = Mathf.Clamp(value, 0.001f, 1f);
        }

        #endregion
        
        #region Overridden methods

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append(GetType().Name);
            result.Append(BaseConstants.TEXT_TOSTRING_START);

            result.Append("Mode='");
            result.Append(Mode);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("StartTimePosition='");
            result.Append(StartTimePosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("EndTimePosition='");
            result.Append(EndTimePosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("StartPosition='");
            result.Append(startPosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("EndPosition='");
            result.Append(endPosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("StartSamplePosition='");
            result.Append(StartSamplePosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("EndSamplePosition='");
            result.Append(EndSamplePosition);
            
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);
            result.Append(BaseConstants.TEXT_TOSTRING_END);

            return result.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            
            LoopPoint other = (LoopPoint)obj;
            
            // Four float pairs must each differ by less than 0.0001; Mode and both sample indices
            // must match exactly.
            return Mode == other.Mode && Math.Abs(StartTimePosition - other.StartTimePosition) < 0.0001f && Math.Abs(EndTimePosition - other.EndTimePosition) < 0.0001f && Math.Abs(StartPosition - other.StartPosition) < 0.0001f && Math.Abs(EndPosition - other.EndPosition) < 0.0001f && StartSamplePosition == other.StartSamplePosition && EndSamplePosition == other.EndSamplePosition;
        }

        public override int GetHashCode()
        {
            // Uses the default object hash, which does not depend on the fields compared in
            // Equals.
            return base.GetHashCode();
        }

        #endregion
    }
}
