/*
 * Keeps one static lock flag. It is set at type initialization and cleared by Unlock only for the
 * one accepted key, and other code reads it through IsLocked.
 */
namespace PMDEditor
{
    /// <summary>
    /// PMDEditorLibいろ
    /// </summary>
    public static class PMDEditorLibClass
    {
        public static bool m_lock;

        static PMDEditorLibClass()
        {
            m_lock = true;
        }
        public static void Unlock(string key)
        {
        	// Any call first sets the lock, so a wrong key locks the library again.
        	m_lock = true;
            if (key == "UnlockPMDEditorLibClass_d129670c-dfa0-42c6-9c87-175204440d8b")
            {
                m_lock = false;
            }
        }
        public static bool IsLocked()
        {
            return m_lock;
        }
    }
}
