/*
 * An integer grade value object in which any negative input collapses to a single no-grade value
 * of -1. It converts implicitly to int and orders by its raw value.
 */
using System.Collections.Generic;
using CSharpFunctionalExtensions;
using Domain.Common;
using UnityEngine;

namespace Models.Contents.Grade
{
    public class Grade : ValueObject
    {
        private const int NoGradeValue = -1;
        
        public int Value { get; }

        public bool IsNoGrade => Value == NoGradeValue;

        private Grade(int grade)
        {
            Value = grade;
        }

        /// <summary>
        /// Example: Create(-5) gives Value -1 with IsNoGrade true, while Create(3) gives Value 3.
        /// </summary>
        public static Grade Create(int grade)
        {
            if (grade < 0)
            {
                return NoGrade;
            }

            return CreateFromGrade(grade);
        }

        private static Grade NoGrade => new Grade(NoGradeValue);

        private static Grade CreateFromGrade(int grade)
        {
            Contracts.Require(grade >= 0, "Grade should be greater than or equal to zero");

            return new Grade(grade);
        }

        public static implicit operator int(Grade grade) => grade.Value;

        /// <summary>
        /// Goes through Create, so casting a negative int yields the no-grade value.
        /// </summary>
        public static explicit operator Grade(int grade) => Create(grade);

        /// <summary>
        /// All comparisons use the raw value, so no grade (-1) ranks below every real grade. For
        /// example, Create(-1) &lt; Create(0) is true.
        /// </summary>
        public static bool operator <=(Grade grade1, Grade grade2) => grade1.Value <= grade2.Value;

        public static bool operator >=(Grade grade1, Grade grade2) => grade1.Value >= grade2.Value;

        public static bool operator <(Grade grade1, Grade grade2) => grade1.Value < grade2.Value;

        public static bool operator >(Grade grade1, Grade grade2) => grade1.Value > grade2.Value;

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Value;
        }
    }
}
