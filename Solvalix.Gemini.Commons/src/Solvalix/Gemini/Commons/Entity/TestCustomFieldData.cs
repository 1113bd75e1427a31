/*
 * Concrete custom field value for tests that adds nothing to AbstractTestCustomFieldData, so that
 * type can be instantiated.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(TestCustomFieldData))]
    public class TestCustomFieldData : AbstractTestCustomFieldData
    {
        public TestCustomFieldData()
        {
            
        }
    }
}
