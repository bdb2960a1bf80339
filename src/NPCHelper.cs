/*
 * Forwards this renderer's visibility changes to NPC.SetVisible.
 */
using UnityEngine;

public class NPCHelper : MonoBehaviour
{
  public IWNPCMovement NPC;

  void OnBecameVisible()
  {
    NPC.SetVisible(true);
  }

  void OnBecameInvisible()
  {
    NPC.SetVisible(false);
  }
}
