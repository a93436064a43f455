/*
 * Runs one shop tab: a click selects it through the controller, and showing or hiding it fades
 * every listed sprite and text mesh in or out over the controller's showHideTime. Show and Hide
 * both stop any running fade first, so only one coroutine changes the shared alpha at a time.
 * Close skips the fade and sets everything invisible at once. Clicks on the tab's elements are
 * passed straight up to the controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class ShopTab : BaseBehaviour
{
    public ShopTabsController controller;

    public ShopBuyElement icon;

    public GameObject content;

    public GameObject activeTab;
    public GameObject passiveTab;

    /// <summary>
    /// Fade progress from 0 to 1, shared by both fades and Close. It starts at 1, so a ShowProcess
    /// that runs before any Hide or Close skips its loop and leaves the colours as they are.
    /// </summary>
    private float alpha = 1F;

    public List<tk2dBaseSprite> sprites = new List<tk2dBaseSprite>();
    public List<tk2dTextMesh> textMeshes = new List<tk2dTextMesh>();

    public List<ShopBuyElement> elements = new List<ShopBuyElement>();

	/// <summary>
	/// Tells the controller first, then forces the icon's click, which skips the icon's own
	/// visibility check.
	/// </summary>
	public void Click ()
	{
        controller.TabClicked (this);
        icon.Click(true);
	}

    public void Show ()
    {
        // Stops a running HideProcess so it can't lower alpha while ShowProcess raises it.
        StopAllCoroutines();
		StartCoroutine("ShowProcess");
        CustomShow();
    }

    public virtual void CustomShow ()
    {

    }

    public void Hide ()
    {
        StopAllCoroutines();
		StartCoroutine("HideProcess");
    }
    
    /// <summary>
    /// Hides the tab instantly. Setting every alpha to 0 puts each colour in step with the tab
    /// alpha, which later fades change by the same amount.
    /// </summary>
    public void Close ()
    {
		activeTab.SetActive(false);
		passiveTab.SetActive(true);
		StopAllCoroutines();
        content.SetActive(false);

        foreach (tk2dBaseSprite sprite in sprites)
        {
            if (sprite != null)
            {
                Color c = sprite.color;
                c.a = 0F;
                sprite.color = c;
            }
            else
            {
                Debug.Log("There is a null sprite in ShopTabs");
            }
        }

        foreach (tk2dTextMesh textMesh in textMeshes)
        {
            Color c = textMesh.color;
            c.a = 0F;
            textMesh.color = c;
        }
        alpha = 0F;
    }

    public virtual void BonusElementClicked (ShopBonusElement clickedElement)
    {
        controller.BonusElementClicked (clickedElement);
    }

    public void UpgradeElementClicked (ShopUpgradeElement clickedElement)
    {
        controller.UpgradeElementClicked (clickedElement);
    }

    public void CastleElementClicked (ShopCastleElement clickedElement)
    {
        controller.CastleElementClicked (clickedElement);
    }

    IEnumerator ShowProcess ()
    {
		activeTab.SetActive(true);
		passiveTab.SetActive(false);
		
		float counter = controller.showHideTime;
        // Alpha change per second. For example, with showHideTime 0.5 the step is 2, so at about
        // 0.0167 s per frame alpha rises about 0.033 per frame and reaches 1 in about 30 frames,
        // possibly passing slightly above 1 on the last one.
        float step = (1F / controller.showHideTime);
        float deltaTime = Time.deltaTime;

        content.SetActive(true);

        while (alpha < 1F)
        {
            deltaTime = Time.deltaTime;
            foreach (tk2dBaseSprite sprite in sprites)
            {
				Color c = sprite.color;
                // Each colour changes relative to its current alpha, so it only matches the tab
                // alpha if all colours started level with it.
                c.a += step*deltaTime;
                sprite.color = c;
            }

            foreach (tk2dTextMesh textMesh in textMeshes)
            {
				Color c = textMesh.color;
                c.a += step*deltaTime;
                textMesh.color = c;
            }
			
            alpha+=step*deltaTime;
            yield return null;
        }
    }
    
    IEnumerator HideProcess ()
    {
		activeTab.SetActive(false);
		passiveTab.SetActive(true);
		
		float counter = controller.showHideTime;
        float step = (1F / controller.showHideTime);
        float deltaTime = Time.deltaTime;

        while (alpha > 0F)
        {
            deltaTime = Time.deltaTime;
            foreach (tk2dBaseSprite sprite in sprites)
            {
				Color c = sprite.color;
                c.a -= step*deltaTime;
                sprite.color = c;
            }

            foreach (tk2dTextMesh textMesh in textMeshes)
            {
				Color c = textMesh.color;
                c.a -= step*deltaTime;
                textMesh.color = c;
            }

            alpha-=step*deltaTime;
            yield return null;
        }
        // Runs only once alpha reaches 0, so a Show that interrupts the fade leaves the content
        // active.
        content.SetActive(false);
    }
}
