using System;

namespace SolvaLix.Gemini.Commons.Entity
{
    /// <summary>
    /// Class TripletBag
    /// This entity is responsible for storing 3 objects together
    /// </summary>
    public class TripletBag
    {
        /// <summary>
        /// Each slot is typed as object, so callers must cast on read and value types are boxed; no
        /// type check is made on assignment.
        /// </summary>
        private object m_FirstValue;
        private object m_SecondValue;
        private object m_ThirdValue;

        /// <summary>
        /// Property First Value
        /// </summary>
        public Object First
        {
            // Returns whatever was last assigned, or null if the default constructor was used and
            // nothing has been set.
            get { return m_FirstValue; }
            set { m_FirstValue = value; }
        }

        /// <summary>
        /// Property Second Value
        /// </summary>
        public Object Second
        {
            get { return m_SecondValue; }
            set { m_SecondValue = value; }
        }

        /// <summary>
        /// Same plain get/set as First and Second; Third defaults to null like the others.
        /// </summary>
        public Object Third
        {
            get { return m_ThirdValue; }
            set { m_ThirdValue = value; }
        }

        /// <summary>
        /// Default constructor. Sets properties to null.
        /// <seealso cref="SolvaLix.Gemini.Commons.Entity.TripletBag">SolvaLix.Gemini.Commons.Entity.TripletBag</seealso>
        /// </summary>
        public TripletBag() { }

        /// <summary>
        /// Constructor with values
        /// <seealso cref="SolvaLix.Gemini.Commons.Entity.TripletBag">SolvaLix.Gemini.Commons.Entity.TripletBag</seealso>
        /// </summary>
        /// <param name="firstValue">Object</param>
        /// <param name="secondValue">Object</param>
        /// <param name="thirdValue">Object</param>
        public TripletBag(Object firstValue, Object secondValue, Object thirdValue)
        {
            // Values are stored as given, with no null check, so any slot may hold null.
            m_FirstValue = firstValue;
            m_SecondValue = secondValue;
            m_ThirdValue = thirdValue;
        }
    }
}
