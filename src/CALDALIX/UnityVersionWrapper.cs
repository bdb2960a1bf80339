using UnityEngine;

namespace CALDALIX
{
    /// <summary>
    /// This empty type keeps the CALDALIX namespace that kefu imports.
    /// </summary>
    public class UnityVersionWrapper{}
}
