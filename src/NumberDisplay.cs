/*
 * Shows an integer on a row of digit objects by swapping each one's material, with Numbers[0] as
 * the ones digit. Setting Number redraws only on a change. Blink flashes the value five times and
 * stops early if the value changes.
 */
using UnityEngine;
using System.Collections;

public class NumberDisplay : MonoBehaviour
{
  public GameObject[] Numbers;
  public Material[] NumberMaterials;
  public Material NumberNone;
  int _number = 0;

  public int Number
  {
    get {
      return _number;
    }
    set {
      if (_number == value) {
        return;
      }
      _number = value;
      SetNumberMaterials(_number);
    }
  }

	// Use this for initialization
	void Start()
  {
    SetNumberMaterials(_number);
	}

  void SetNumberMaterials(int number)
  {
    // Zero or negative values blank every digit.
    if (number <= 0) {
      foreach (GameObject go in Numbers) {
        go.GetComponent<Renderer>().material = NumberNone;
      }
    } else {
      int tempnum = number;
      int n = 0;
      for (int i = 0; i < Numbers.Length; i++) {
        // Digits are taken from the lowest place: 305 on three objects gives materials 5, 0, 3; on
        // five objects the top two show NumberNone once tempnum is 0; places beyond Numbers.Length
        // are dropped.
        int r = tempnum % 10;
        if (tempnum == 0) {
          Numbers[n++].GetComponent<Renderer>().material = NumberNone;
        } else {
          Numbers[n++].GetComponent<Renderer>().material = NumberMaterials[r];
        }
        tempnum /= 10;
      }
    }
  }

  IEnumerator BlinkNumber(int number)
  {
    if (number == 0) {
      yield break;
    }

    if (this.GetComponent<AudioSource>() != null) {
      this.GetComponent<AudioSource>().Play();
    }

    for (int i = 0; i < 5; i++) {
      yield return new WaitForSeconds(0.5f);
      SetNumberMaterials(0);
      if (number != _number) {
        break;
      }
      yield return new WaitForSeconds(0.5f);
      if (number != _number) {
        break;
      }
      SetNumberMaterials(number);
    }

    SetNumberMaterials(_number);
  }

  public void Blink()
  {
    StartCoroutine(BlinkNumber(_number));
  }
}
