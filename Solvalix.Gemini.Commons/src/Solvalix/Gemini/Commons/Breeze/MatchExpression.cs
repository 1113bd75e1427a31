/*
 * A named, serializable expression with a replacement value. It is the item type of
 * EnquiryMailbox's subject, replace and truncate expression lists.
 */
using System;

namespace Solvalix.Gemini.Commons.Breeze
{
    [Serializable]
    public class MatchExpression : Foundation.Commons.Entity.BaseEntity
    {
        public string Name { get; set; }

        public string Expression { get; set; }

        public string ReplaceValue { get; set; }

        public override bool IsValidForCreate()
        {
            throw new NotImplementedException();
        }

        public override bool IsValidForEdit()
        {
            throw new NotImplementedException();
        }
    }
}
