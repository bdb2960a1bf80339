using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the Chinese text tables into maps that last across scenes; any component that reads them
/// must run after its Awake.
/// </summary>
public class LocalizationManager : MonoBehaviour {

    public static LocalizationManager instance;

    //ID(标签) <- -> value(文本值)
    public Dictionary<string, string> localizationMap = new Dictionary<string, string>();

    //ID(标签) <- -> (文本值)
    public Dictionary<string, string> tagLocalizationMap = new Dictionary<string, string>();

    public static bool muchMoney = false;
	// Use this for initialization
	void Awake () {

		// The last instance to run Awake becomes instance; there is no check for duplicates.
		instance = this;
		DontDestroyOnLoad(gameObject);
		// Filled here, not in Start, so that labels of the same scene find the maps in their own Awake.
		Load();
	}

	void Load()
	{
		//在根目录下加载"Localization_CN"文件(若格式为txt，则这里的名字是不包括txt后缀的)
		//返回的是Object源文件
        

        TextAsset localizationAs = Resources.Load("Localization_cn") as TextAsset;

        TextAsset tagLocalizationAs = Resources.Load("LocalizationTag_cn") as TextAsset;

		//以'\n'为分割符将这些文本内容切成一块一块,若能成功切割，则返回的是字符串数组(前提： 文本中必须有'\n'这个符号)
		string[] lines = localizationAs.text.Split('\n');

		string[] tagLines = tagLocalizationAs.text.Split('\n');



        //循环将每一行文本封装到字典中的Key和Value中
        for (int i = 0; i < lines.Length; i++)
        {
            //一行文本中如果含有"␣"或者","，则以这个为分割符将这行文本切成一块一块(因为一行文本有两个变量:UILable的标签和目标语言文本)
            string[] words = lines[i].Split(',');
            //如果一行文本中字符串的片数小于2，则结束本次循环(若是想换成大于2，则可以用if语句，这样读取失败的文本对应的id也会被记下)
            if (words.Length < 2)
            {
                continue;
            }
            if (words.Length == 2)
            //数组的长度等于2表示读取正确，是标准的可用文本内容(中间没有多余的间隔符；没有缺失某个变量值)
            {
                //将获取到的内容封装到字典中的key和value(UILabel的标签和目标语言文本)
                localizationMap.Add(words[0], words[1]);
            }
            else
            {
                // i starts at zero, so the line number in the log is one lower than the line in
                // the file.
                Debug.LogError(string.Format("请检查 Localization_cn.txt 中的第{0}行文本",i));
                continue;
            }
        }

        //循环将每一行文本封装到字典中的Key和Value中
        for (int i = 0; i < tagLines.Length; i++)
        {
            //一行文本中如果含有"␣"或者","，则以这个为分割符将这行文本切成一块一块(因为一行文本有两个变量:UILable的标签和目标语言文本)
            string[] words = tagLines[i].Split(',');
            //如果一行文本中字符串的片数小于2，则结束本次循环(若是想换成大于2，则可以用if语句，这样读取失败的文本对应的id也会被记下)
            if (words.Length < 2)
            {
                continue;
            }
            if (words.Length == 2)
            //数组的长度等于2表示读取正确，是标准的可用文本内容(中间没有多余的间隔符；没有缺失某个变量值)
            {
                //将获取到的内容封装到字典中的key和value(UILabel的标签和目标语言文本)
                tagLocalizationMap.Add(words[0], words[1]);
            }
            else
            {
                Debug.LogError(string.Format("请检查 LocalizationTag_cn.txt 中的第{0}行文本", i));
                continue;
            }
        }
    }
}
