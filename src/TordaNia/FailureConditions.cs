/*
 * Holds a simulated failure's occurrence mode and frequency; subclasses supply the failure names
 * and apply a chosen type, and can notify listeners through OnChanged.
 */
using System;

namespace TordaNia
{
    /// <summary>
    /// Describes which simulated failure occurs and how often.
    /// </summary>
    [Serializable]
    public abstract class FailureConditions
    {
        protected FailureOccurrence occurrence;
        protected int frequency;

        /// <summary>
        /// Returns the selectable names and sets cur to the index of the current one, which
        /// FailuresForm selects in its combo box.
        /// </summary>
        public abstract string[] GetFailureNames(out int cur);

        public abstract void SetFailureType(string type);

        public event FailureConditionsChangedHandler Changed;

        public FailureOccurrence Occurrence
        {
            get { return occurrence; }
            set { occurrence = value; }
        }

        public int Frequency
        {
            get { return frequency; }
            set { frequency = value; }
        }

        protected void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this);
            }
        }

        protected FailureConditions()
        {
        }
    }
}
