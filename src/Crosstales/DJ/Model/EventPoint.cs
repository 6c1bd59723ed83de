/*
 * Describes one event position held three ways at once: seconds, a fraction of the track from 0 to
 * 1, and a sample index, together with a PointMode value. Only the fraction is bounded, by a Range
 * attribute in the inspector and by clamping in its property setter; seconds and samples are taken
 * as given. ToString lists all four values and Equals compares them with a small float tolerance.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.DJ.Model.Enum;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Model
{
    /// <summary>Model for the event point.</summary>
    [Serializable]
    public class EventPoint
    {
        #region Variables

        /// <summary>
        /// Stored and reported only; nothing in this class reads it to choose among the seconds,
        /// percent and sample fields.
        /// </summary>
        [Tooltip("Mode for the loop (default: SECONDS).")] public PointMode Mode = PointMode.SECONDS;

        [Header("Seconds")] [Tooltip("The position of the event in seconds.")] public float EventTimePosition = 5f;

        /// <summary>
        /// Data serialized under the name EventPosition still loads into this private field; Range
        /// bounds only the inspector slider, while code assignments go through the clamping
        /// property.
        /// </summary>
        [FormerlySerializedAs("EventPosition")] [Header("Percent")] [Tooltip("The position of the event in percent."), Range(0f, 1f), SerializeField]
        private float eventPosition = 0.1f;

        [Header("Samples")] [Tooltip("The position of the event in samples.")] public int EventSamplePosition = 100000;

        #endregion


        #region Properties

        /// <summary>The position of the event in percent.</summary>
        public float EventPosition
        {
            get => eventPosition;
            // Clamp01 keeps the value in 0..1, so setting 1.5 stores 1 and setting -0.2 stores 0.
            set => eventPosition = Mathf.Clamp01(value);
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

            result.Append("EventTimePosition='");
            result.Append(EventTimePosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("EventPosition='");
            result.Append(eventPosition);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("EventSamplePosition='");
            result.Append(EventSamplePosition);
            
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
            
            EventPoint other = (EventPoint)obj;
            
            // Floats count as equal within 0.0001, so 5 and 5.00005 seconds match but 5 and 5.001
            // do not; Mode and the sample index must match exactly.
            return Mode == other.Mode && Math.Abs(EventTimePosition - other.EventTimePosition) < 0.0001f && Math.Abs(EventPosition - other.EventPosition) < 0.0001f && EventSamplePosition == other.EventSamplePosition;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
