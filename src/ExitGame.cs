/*
 * Quits the application when Exit is called; Application.Quit has no effect inside the editor.
 */
using UnityEngine;

public class ExitGame : MonoBehaviour
{
    public void Exit()
    {
        Application.Quit();
    }
}
