/*
 * In Awake, looks up the Tag's current StringValue as a key in LocalizationManager's tag map and
 * replaces the value with its entry. It therefore relies on the manager's Awake having run first.
 */
using UnityEngine;

public class TagLocaliztion : MonoBehaviour
{
    //是否已经本地化过
    private bool localized;

    //这里让本地化在UI标签加载到界面上之前执行,这样就能避免UILabel的闪烁
    //(通过照相机最后绘制UI标签的方式来改变文本值的话,UILabel会闪烁一下,因为这个方式是在绘制UI标签之后设置文本)
    void Awake()
    {
        if (localized)
        {
            return;
        }
        // An empty value has nothing to look up, so it is left as it is.
        if (string.IsNullOrEmpty(this.GetComponent<Tag>().StringValue))
        {
            return;
        }
        // A missing key throws; the object's name is logged and the exception is rethrown.
        try
        {
            //如果UILabel的text值没有赋值过，才赋值
           if ( this.GetComponent<Tag>().StringValue != LocalizationManager.instance.tagLocalizationMap[this.GetComponent<Tag>().StringValue])
            {
                //根据已封装好的value值设置UILabel的text值
                this.GetComponent<Tag>().StringValue = LocalizationManager.instance.tagLocalizationMap[this.GetComponent<Tag>().StringValue];
                // Set only after a change, so a value equal to its own entry is never marked.
                localized = true;
            }
        }
        catch (System.Exception)
        {
            Debug.LogError("ERROR Tag:" + gameObject.name);
            throw;
        }
    }
}
