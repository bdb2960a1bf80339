/*
 * In Awake, replaces this object's UILabel text with the entry for ID from LocalizationManager's
 * map. It therefore relies on the manager's Awake having filled the map first.
 */
using UnityEngine;

public class Localization_CN : MonoBehaviour {

	//UILabel标签对应的ID
	public string ID;
	//是否已经本地化过
	private bool localized;
	
	//这里让本地化在UI标签加载到界面上之前执行,这样就能避免UILabel的闪烁
	//(通过照相机最后绘制UI标签的方式来改变文本值的话,UILabel会闪烁一下,因为这个方式是在绘制UI标签之后设置文本)
	void Awake () {
		if (localized)
		{
			return;
		}
		// A missing ID throws KeyNotFoundException, which is logged with the ID and rethrown.
		try
		{
			//如果UILabel的text值没有赋值过，才赋值
			if (GetComponent<UILabel>().text!=LocalizationManager.instance.localizationMap[ID])
			{
				//根据已封装好的value值设置UILabel的text值
				GetComponent<UILabel>().text = LocalizationManager.instance.localizationMap[ID];
				// Set only when the text actually changed.
				localized = true;
			}
		}
		catch (System.Exception)
		{
			Debug.LogError("ERROR:" + ID);
			throw;
		}
	}
}
