/*
 * On every enable, even in the editor, moves this object last among its siblings.
 */
using UnityEngine;

namespace SellaTro
{
    [ExecuteInEditMode()]
    public class CS_BringToFront : MonoBehaviour
    {
        void OnEnable()
        {
            transform.SetAsLastSibling();
        }
    }
}
