/*
 * Counts the NPCAgent components that have claimed this marker; IsAvailable holds while fewer than
 * AgentLimit, 1 by default, are registered.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCAgentTarget : MonoBehaviour
{
  HashSet<NPCAgent> _agents = new HashSet<NPCAgent>();
  public int AgentLimit = 1;

  public bool IsAvailable()
  {
    return _agents.Count < AgentLimit;
  }

  public bool IsAgentTarget(NPCAgent agent)
  {
    return _agents.Contains(agent);
  }

  public bool AddAgent(NPCAgent agent)
  {
    // Adding an agent that is already registered returns false and leaves the count unchanged.
    return _agents.Add(agent);
  }

  public bool RemoveAgent(NPCAgent agent)
  {
    return _agents.Remove(agent);
  }

  public int GetAgentCount()
  {
    return _agents.Count;
  }
}
