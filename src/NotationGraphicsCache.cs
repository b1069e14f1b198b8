/*
 * Pools NotationGraphic components in two separate lists, one for text and one for images, so
 * sheet music elements can be handed out again instead of being built each time. Create scans a
 * pool for an item that is not marked CurrentlyUsed and already sits under the requested parent;
 * if none fits, it makes a new GameObject with a NotationGraphic and appends it. Either way the
 * item is marked used and reparented. Callers reach graphics through the object they render, and
 * DestroyAllUsedUnityGameObjects destroys the in-use ones while free ones stay pooled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Image                         = UnityEngine.UI.Image;
using Text                          = UnityEngine.UI.Text;
using Sprite                        = UnityEngine.Sprite;
using Font                          = UnityEngine.Font;
using ImageType                     = UnityEngine.UI.Image.Type;

public class NotationGraphicsCache
{
    List<NotationGraphic> textPool          = new List< NotationGraphic >();
    List<NotationGraphic> imagePool         = new List< NotationGraphic >();



    public NotationGraphic GetText( Transform parent, Font font, int fontSize )
    {
        var graphics = Create( textPool, parent );
        graphics.SetToText( font, fontSize );
        return graphics;
    }



    public NotationGraphic GetImage( Transform parent, Sprite sprite, ImageType imageType )
    {
        var graphics = Create( imagePool, parent );
        graphics.SetToImage( sprite, imageType );
        // Image graphics are handed out with the mask off; SetMaskState also deactivates the
        // filler child object.
        graphics.SetMaskState( false );
        return graphics;
    }
    
    static void Iterate( object rendered, IList<NotationGraphic> items, System.Action<NotationGraphic> action )
    {
        // The count is read once before the loop, so items appended by the action are not visited.
        for( int i = items.Count, n = 0 ; n < i ; n++ )
        {
            var item = items[n];
            // Matching compares hash codes of the rendered objects; a graphic whose RenderedObject
            // is null never matches.
            if( item.DoesRepresentGraphic( rendered ) )
            {
                action( item );
            }
        }
    }

    /// <summary>
    /// Perform requested action on all graphics that represent object passed.
    /// </summary>
    /// <param name="rendered">Object be represented by the graphic(e.g. MusicScore.Note)</param>
    /// <param name="action">Function that will be performed on every graphic representing the same object.</param>
    public void PerformActionIfGraphicCoveringIsUpcoming( object rendered, System.Action<NotationGraphic> action )
    {
        Iterate( rendered, textPool, action );
        Iterate( rendered, imagePool, action );
    }

    public void RemoveHashedPoolItems()
    {
        // Only the lists are cleared; the GameObjects are not destroyed and no pool references
        // them afterwards.
        textPool.Clear();
        imagePool.Clear();
    }

    /// <summary>
    /// Destroys the GameObjects of the graphics in use and drops them from the pools; free
    /// graphics stay for reuse.
    /// </summary>
    public void DestroyAllUsedUnityGameObjects()
    {
        DestroyUsed( textPool );
        DestroyUsed( imagePool );
    }

    static void DestroyUsed( List<NotationGraphic> pool )
    {
        // Walking backwards keeps RemoveAt from shifting entries that have not been visited yet.
        for( int n = pool.Count - 1 ; n >= 0 ; n-- )
        {
            var item = pool[n];
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // stale entries are dropped here too.
            if( item == null || item.CurrentlyUsed )
            {
                if( item != null )
                {
                    Object.Destroy( item.gameObject );
                }
                pool.RemoveAt( n );
            }
        }
    }

    static NotationGraphic Create( List<NotationGraphic> pool, Transform toParent )
    {
        int itemCount = pool.Count;
        NotationGraphic item = null;

        for( int n = 0 ; n < itemCount ; n++ )
        {
            var cur = pool[n];
            // A free item under a different parent is not reused, so each parent builds up its own
            // set of pooled items.
            if( !cur.CurrentlyUsed && cur.transform.parent == toParent )
            {
                item = cur;
                break;
            }
        }

        if( item == null )
        {
            item = CreateNew();
            pool.Add( item );
        }

        item.CurrentlyUsed = true;
        // SetParent also resets position, scale, rotation, anchors, pivot and a 2 by 8 size,
        // clearing layout left over from the previous use.
        item.SetParent( toParent );
        return item;
    }

    static NotationGraphic CreateNew()
    {
        GameObject gameObject = new GameObject();
        // AddComponent runs Awake, which adds the RectTransform, CanvasRenderer, Mask,
        // ColorUpdater and filler child; the Text or Image comes later from SetToText or
        // SetToImage.
        NotationGraphic p = gameObject.AddComponent< NotationGraphic >();

        return p;
    }
}
