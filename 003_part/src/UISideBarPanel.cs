/*
 * Slide-in side menu. Start sets the tween's shown position from the camera's view width and lays
 * out the bar buttons in a grid relative to the first one. ActivateSidebar toggles between
 * ShowSideBar and HideSideBar, sending analytics events, and ignores clicks while a slide is
 * playing. Each slide registers a finish callback that updates m_IsShown and m_IsPlaying; buttons
 * are enabled only once the panel is fully shown and disabled as soon as hiding starts. A block
 * collider and a color tween cover the rest of the screen while the panel is out.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UISideBarPanel : UISlidingPanel {

    public TweenPosition m_Tweener;
    public bool m_IsShown = false;
    public bool m_IsPlaying = false;

    public List<UIButton> m_BarButtons;
    public List<UIButton> m_ExtraButtons;
    public float m_ButtonDistanceX;   //For the buttons spawn
	public float m_ButtonDistanceY;	//For the buttons spawn
    public int m_NumberOfRows;  //For the buttons spawn on first page
    public int m_NumberOfColumns;   //For the buttons spawn on first page
    public TweenColor m_BlockColor;
    public BoxCollider m_BlockCollider;
    public QuizGUI m_QuizManager;
    public BoxCollider m_PlayerInfoCollider;    //To prevent user from opening player menu adding this var and taking care of it when we hide/show the slidingPanel
    public GameObject m_BackGroundDeactivated;  //To make the inactive buttons look greyscale

    public bool m_SortByRows;   //Self-Explanatory 
	public int m_NumberOfElements;  //Number of columns or rows
    public GameObject m_ScrollButtonWrapper;
    public Vector3 m_OriginalWrapperPos;

    public UIPanel m_ScrollPanel;   //Just for Server Page
    public int m_WebPlayerDepth;    //For fixing bugs with webplayer


    //Math it up
    private float RatioCalculator(float width)
    {
        // Linear in the view width in world units: a width of 10 gives -50 + 1750 = 1700.
        return -50f + width*175f;
    }

    public void ResetScroll()
    {
        m_ScrollButtonWrapper.transform.localPosition = m_OriginalWrapperPos;
    }

    void Start()
    {
        // Captured before any scrolling so ResetScroll can return the wrapper here.
        m_OriginalWrapperPos = m_ScrollButtonWrapper.transform.localPosition;

        Camera cam = Camera.main;
        // For an orthographic camera the view height is twice orthographicSize: size 5 with aspect
        // 1.6 gives 10 high and 16 wide.
        float height = 2f * cam.orthographicSize;
        float width = height * cam.aspect;

        m_Tweener.to.x = RatioCalculator(width);

        // The block color fades over the same time as the slide.
        m_BlockColor.duration = m_Tweener.duration;

        int numberOfElements = m_BarButtons.Count;

        // Button 0 is the anchor and keeps its position; every other button is placed relative to
        // it.
        if (numberOfElements > 1)
        {
            UIButton AuxLeftButton = m_BarButtons[0];

            for (int i = 1; i < numberOfElements; i++)
            {
                int row, column;
                // With m_SortByRows each row holds m_NumberOfElements buttons: with 3, button 5 is
                // column 2, row 1; otherwise the roles swap and button 5 is row 2, column 1.
                if (m_SortByRows)
                {
                    column = i % m_NumberOfElements;
                    row = i / m_NumberOfElements;
                }
                else
                {
                    row = i % m_NumberOfElements;
                    column = i / m_NumberOfElements;
                }

                GameObject auxButton = m_BarButtons[i].gameObject;

                float aLocalY = AuxLeftButton.transform.localPosition.y;
				float anchorHalfHeight = AuxLeftButton.transform.FindChild("Background").GetComponent<UISprite>().height / 2;
                float buttonHalfHeight = auxButton.transform.FindChild("Background").GetComponent<UISprite>().height / 2;

				// The column index steps the button down by m_ButtonDistanceY and the row index
				// steps it right by m_ButtonDistanceX, each plus twice the summed half sizes of
				// earlier buttons in the same line.
				float yCoord = aLocalY - column * m_ButtonDistanceY - 2f * GetAllOfBackgroundsColums(i, row);  //To make the columns separate

                float aLocalX = AuxLeftButton.transform.localPosition.x;
                float anchorHalfWidth = AuxLeftButton.transform.FindChild("Background").GetComponent<UISprite>().width / 2;
                float buttonHalfWidth = auxButton.transform.FindChild("Background").GetComponent<UISprite>().width / 2;

				float xCoord = aLocalX + row * m_ButtonDistanceX + 2f * GetAllOfBackgroundsRows(i, column); //To make the rows separate

                Vector3 newPos = auxButton.transform.localPosition;

                newPos.y = yCoord;
                newPos.x = xCoord;

                auxButton.transform.localPosition = newPos;
            }
        }
    }

    /// <summary>
    /// Sums half the background width of each earlier button whose index falls in the given group,
    /// by i % m_NumberOfElements when not sorting by rows and i / m_NumberOfElements when sorting:
    /// with 3, unsorted, index 7 and group 1, buttons 1 and 4 count.
    /// </summary>
    public float GetAllOfBackgroundsColums(int index, int column)
    {
        float aux = 0f;
        for (int i = 0; i < index; i++ )
        {
            if(!m_SortByRows && i % m_NumberOfElements == column)    //Just going through the buttons before it
            {
                aux = aux + ((m_BarButtons[i].transform.FindChild("Background")).GetComponent<UISprite>().width / 2);
            }

            if(m_SortByRows && i / m_NumberOfElements == column)    //Just going through the buttons before it
            {
                aux = aux + ((m_BarButtons[i].transform.FindChild("Background")).GetComponent<UISprite>().width / 2);
            }
        }
        return aux;
    }

    /// <summary>
    /// Same walk as above with the two grouping tests swapped and half heights summed instead of
    /// half widths.
    /// </summary>
    public float GetAllOfBackgroundsRows(int index, int row)
    {
        float aux = 0f;
        for (int i = 0; i < index; i++)
        {
            if (!m_SortByRows && i / m_NumberOfElements == row)    //Just going through the buttons before it
            {
                aux = aux + ((m_BarButtons[i].transform.FindChild("Background")).GetComponent<UISprite>().height / 2);
            }

            if (m_SortByRows && i % m_NumberOfElements == row)    //Just going through the buttons before it
            {
                aux = aux + ((m_BarButtons[i].transform.FindChild("Background")).GetComponent<UISprite>().height / 2);
            }
        }
        return aux;
    }

    /// <summary>
    /// Enables or disables both pages of buttons, skipping null entries, and the player info
    /// collider; the greyed background is shown exactly when the buttons are disabled.
    /// </summary>
    public void SetButtonState(bool state)
    {
        //1st page
        for (int i = 0; i < m_BarButtons.Count; i++)
        {
            if (m_BarButtons[i] != null)
            {
                m_BarButtons[i].isEnabled = state;
            }
        }

        //2nd page
        for (int j = 0; j < m_ExtraButtons.Count; j++)
        {
            if(m_ExtraButtons[j] != null)
            {
                m_ExtraButtons[j].isEnabled = state;
            }
        }

        m_PlayerInfoCollider.enabled = state;
        m_BackGroundDeactivated.SetActive(!state);
    } 

    /// <summary>
    /// Snaps the panel back to hidden without animation, clears pending finish callbacks and both
    /// flags, and leaves the buttons disabled as in the hidden state.
    /// </summary>
    public void ResetToInitial()
    {
        Debug.LogError("ResettoInitial");
        SetButtonState(true);
        m_BlockCollider.enabled = false;
        if (m_IsShown)
        {
            // Setting the forward direction before ResetToBeginning rewinds to the tween's
            // starting point; the tween is disabled further down so it does not play.
            m_Tweener.PlayForward();
            m_Tweener.ResetToBeginning();

            m_BlockColor.PlayForward();
            m_BlockColor.ResetToBeginning();

            m_BlockColor.enabled = false;
        }
        else if (m_IsPlaying)
        {
            m_Tweener.ResetToBeginning();
            m_BlockColor.ResetToBeginning();

            m_BlockColor.enabled = false;
        }
        m_Tweener.enabled = false;
       
        // Dropping the finish callbacks keeps an interrupted slide from changing the flags
        // afterwards.
        m_Tweener.onFinished.Clear();

        m_IsShown = false;
        m_IsPlaying = false;

        SetButtonState(false);
        ResetScroll();
    }

    public void ShowSideBar()
    {
        // The callback is added before playing; OnShowFinished removes itself so it runs once per
        // show.
        EventDelegate.Add(m_Tweener.onFinished, OnShowFinished);
        m_Tweener.PlayForward();
        m_IsPlaying = true;

        m_BlockColor.PlayForward();
        m_BlockCollider.enabled = true;
    }

    public void OnShowFinished()
    {
        m_Tweener.RemoveOnFinished(new EventDelegate(OnShowFinished));
        // Buttons are enabled only here, after the slide has finished.
        m_IsPlaying = false;
        m_IsShown = true;
        SetButtonState(true);
    }

    public void OnHideFinished()
    {
        m_Tweener.RemoveOnFinished(new EventDelegate(OnHideFinished));
        m_IsPlaying = false;
        m_IsShown = false;
        m_BlockCollider.enabled = false;
        ResetScroll();
    }

    public void HideSideBar()
    {
        m_Tweener.PlayReverse();
        m_BlockColor.PlayReverse();
        // Buttons are disabled at the start of the hide, while the block collider stays on until
        // OnHideFinished.
        EventDelegate.Add(m_Tweener.onFinished, OnHideFinished);
        m_IsPlaying = true;
        SetButtonState(false);
    }

    public void ActivateSidebar()
    {
        // Clicks during a slide are ignored so a show and a hide cannot overlap.
        if(m_IsPlaying)
        {
            return;
        }

        // Every accepted click sends a menu click event, followed by a hide or show event chosen
        // by the current state.
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("TopBar_ClickMenu", m_QuizManager.SetDefaultParameters(), false);
        if(m_IsShown)
        {
            MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_Hide", m_QuizManager.SetDefaultParameters(), false);
            HideSideBar();
        }
        else
        {
            MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_Show", m_QuizManager.SetDefaultParameters(), false);
            ShowSideBar();
        }
    }
}
