// Stand-in for the form designer's shared library, which can't be had here: the labels that the
// designer reads off each function and parameter.
using System;

namespace LanlaNex.Designer.Shared.Functions
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DesignerFunctionAttribute : Attribute
    {
        private readonly string _description;

        public DesignerFunctionAttribute(string description)
        {
            _description = description;
        }

        public string Description
        {
            get { return _description; }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class DesignerFunctionClassificationAttribute : Attribute
    {
        private readonly string _classification;

        public DesignerFunctionClassificationAttribute(string classification)
        {
            _classification = classification;
        }

        public string Classification
        {
            get { return _classification; }
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class DesignerParameterAttribute : Attribute
    {
        private readonly string _description;

        public DesignerParameterAttribute(string description)
        {
            _description = description;
        }

        public string Description
        {
            get { return _description; }
        }
    }
}
