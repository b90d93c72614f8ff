using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// Calls XCT.Init() in main application upon initialization
    /// </summary>
    /// <example> 
    /// <code>
    /// new XCTInitCaller().CallInit();
    /// </code>
    /// </example>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Calls Init() static method of XCT. Requirement of CommunityToolkit.
        /// </summary>
        public void CallInit() => XCT.Init();
    }
}
