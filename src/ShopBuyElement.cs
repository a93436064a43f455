/*
 * Base shop entry whose Init and ReInit do nothing; both Click overloads ignore their argument and
 * forward to the tab's first element.
 */
using UnityEngine;


internal class ShopBuyElement : BaseBehaviour
{
    public ShopTab tab;
    public tk2dSprite icon;
    public string enableSpriteName;
    public string disableSpriteName;

    public virtual void Init()
    {
    }

    public virtual void ReInit()
    {
    }

    public virtual void Click()
    {
        this.tab.elements[0].Click();
    }

    public virtual void Click(bool forseUpdate)
    {
        this.tab.elements[0].Click();
    }
}
