/*
 * Wraps a test type entity with an image path, orders types by sequence and then label, and treats
 * two as equal when their entity ids match.
 */
using Solvalix.Gemini.Commons.Meta;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class TestTypeDto : IComparer, IComparer<TestTypeDto>, IComparable, IComparable<TestTypeDto>, IEquatable<TestTypeDto>
    {
        public TestTypeOLD Entity { get; set; }

        public string FullImagePath { get; set; }

        /// <summary>
        /// FullImagePath starts empty rather than null, unlike in the priority and severity DTOs.
        /// </summary>
        public TestTypeDto(TestTypeOLD entity)
        {
            Entity = entity;
            FullImagePath = string.Empty;
        }

        public TestTypeDto() : this(new TestTypeOLD()) { }

        public int Compare(object x, object y)
        {
            return Compare(x as TestTypeDto, y as TestTypeDto);
        }

        /// <summary>
        /// Nulls sort last; a lower Sequence wins outright, and only equal sequences reach the
        /// label comparison.
        /// </summary>
        public int Compare(TestTypeDto x, TestTypeDto y)
        {
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            var compare = x.Entity.Sequence.CompareTo(y.Entity.Sequence);

            return compare == 0 ? x.Entity.Label.CompareTo(y.Entity.Label) : compare;
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as TestTypeDto);
        }

        public int CompareTo(TestTypeDto other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// Equality uses entity ids only; other must be non-null.
        /// </summary>
        public bool Equals(TestTypeDto other)
        {
            return Entity.Id == other.Entity.Id;
        }
    }
}
