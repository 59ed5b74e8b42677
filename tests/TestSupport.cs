using System.Reflection;
using IxtaLia;

namespace Tests
{
    /// <summary>Shared by the tests that create a DSGameEngine: the program makes one engine per process, the tests several.</summary>
    public static class TestSupport
    {
        /// <summary>Drops the global resource manager, so the next engine loads its embedded textures afresh.</summary>
        public static void FreshResourceManager()
        {
            typeof(DSResourceManager).GetField("m_oSingletonInstanceOfMe", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }
}
