/*
 * Returns to the "Menu" scene when the Cancel button is pressed or this object's collider is
 * clicked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Scripting;


public class Controls : MonoBehaviour
{   
    void Update()
    {
        if (Input.GetButtonDown("Cancel"))
        {
            SceneManager.LoadScene("Menu");
        }
    }

    private void OnMouseDown() {
        SceneManager.LoadScene("Menu");
    }
}
