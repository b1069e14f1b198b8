/*
 * Base for list row components that are set up from a model of type TModel.
 */
using UnityEngine;

public abstract class PooledListRow<TModel> : MonoBehaviour
{
    public abstract void Initialize(TModel model);
}
