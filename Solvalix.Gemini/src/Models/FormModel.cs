/*
 * Holds a form's id, path, permission flag and a list of field models, each paired with a string
 * key. The constructor starts Fields empty, and the list keeps pairs in the order callers add
 * them.
 */
using Solvalix.Gemini.Commons.Entity;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Models
{
    public class FormModel
    {
        public List<Pair<string,BaseFieldModel>>    Fields { get; set; }
        public bool                                 PermissionDenied { get; set; }
        public string                               Id { get; set; }
        public string                               Path { get; set; }

        public FormModel(string id)
        {
            Fields                                  = new List<Pair<String,BaseFieldModel>>();
            Id                                      = id;
        }
    }
}
