/*
 * Keeps open windows in the order they were added, with the last one on top. Escape handling
 * closes the top window through its OnEscape event.
 */
using System.Collections.Generic;

public class CloseableWindowsStack : BehaviourSingleton<CloseableWindowsStack>
{
    private List<CloseableWindow> m_Windows = new List<CloseableWindow>();

    /// <summary>
    /// While this is set, CloseTopWindow does nothing and returns false.
    /// </summary>
    public static bool DontClose = false;

    public void Add(CloseableWindow window)
    {
        this.m_Windows.Add(window);
    }

    public List<CloseableWindow> GetAllWindows()
    {
        return this.m_Windows;
    }

    public void Remove(CloseableWindow window)
    {
        if (this.IsEmpty())
        {
            return;
        }
        // Removes every entry for this window, because Add does not prevent duplicates.
        this.m_Windows.RemoveAll(w => w == window);
    }

    public void CloseTopWindowVoid()
    {
        CloseTopWindow();
    }

    public CloseableWindow GetTopWindow()
    {
        return IsEmpty() ? null : m_Windows[m_Windows.Count - 1];
    }

    public bool CloseTopWindow()
    {
        if (DontClose)
        {
            return false;
        }
        bool closed = !IsEmpty();

        if (closed)
        {
            // Only persistent OnEscape listeners, the ones set in the editor, are counted. A
            // window with none is left open and the method returns false.
            if (m_Windows[m_Windows.Count - 1].OnEscape != null && m_Windows[m_Windows.Count - 1].OnEscape.GetPersistentEventCount() > 0)
            {
                m_Windows[m_Windows.Count - 1].OnEscape.Invoke();
            }
            else
            {
                closed = false;
            }
        }

        return closed;
    }

    public void CloseAllWindows()
    {
        // Iterates over a copy because the windows' Close methods call RemoveFromStack, which
        // changes m_Windows during the loop. Unlike CloseTopWindow, this invokes OnEscape whether
        // or not it has persistent listeners.
        var list = new List<CloseableWindow>(m_Windows);
        list.Modify(w => w.OnEscape.Invoke());
    }

    public bool IsEmpty()
    {
        return this.m_Windows.Count == 0;
    }
}
