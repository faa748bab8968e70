using System;

namespace CommonUtils.Testing
{
    /// <summary>
    /// Marks code that coverage reports leave out.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class ExcludeFromCodeCoverageAttribute : Attribute
    {
    }
}
