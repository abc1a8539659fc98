/*
 * Swaps the material that a Spine skeleton's attachments render with, in edit mode as well as play
 * mode. It builds one override per draw-order position the first time it runs, and again whenever
 * the draw order length changes. Each attachment that has a renderer object gets a fresh
 * AtlasRegion whose page holds either the material listed for the attachment's name in
 * _materialOverrides or _originalMaterial. Later calls reapply the cached regions only when
 * _updateEachFrame is set, each to the attachment it was built for; another attachment now at that
 * position gets a region of its own. The get and set helpers cover region, mesh and skinned mesh
 * attachments alike.
 */
using UnityEngine;
using Spine;
using System;
using System.Linq;

namespace Spine
{
    [RequireComponent( typeof( MeshRenderer ) )]
    [RequireComponent( typeof( SkeletonRenderer ) )]
    [ExecuteInEditMode]
    public class SpineOverrideAtlasMaterials : MonoBehaviour
    {
        /// <summary>
        /// Inspector entry pairing an attachment name with the material to use for it.
        /// </summary>
        [Serializable]
        public class AttachmentMaterialOverrides
        {
            public string AttachmentName;
            public Material OverrideMaterial;
        }

        /// <summary>
        /// Cached result for one draw-order position; OverrideAtlasRegion is what is assigned as
        /// the attachment's renderer object.
        /// </summary>
        public class AttachmentOverride
        {
            public int AttachmentIndex;

            public Attachment Attachment;

            public AtlasRegion OverrideAtlasRegion;
        }

        [SerializeField]
        SkeletonRenderer _skeletonRenderer;

        [SerializeField]
        bool _updateEachFrame;

        [SerializeField]
        Material _originalMaterial;

        [SerializeField]
        AttachmentMaterialOverrides[] _materialOverrides;

        /// <summary>
        /// Indexed by draw-order position; a null entry means that position is left unchanged.
        /// </summary>
        AttachmentOverride[] _attachmentOverrides;

        /// <summary>
        /// Unity calls this for each camera about to render the object, so it can run several times
        /// in one frame.
        /// </summary>
        void OnWillRenderObject()
        {
            if( _skeletonRenderer == null || _skeletonRenderer.skeleton == null )
                return;

            ExposedList<Slot> drawOrder = _skeletonRenderer.skeleton.drawOrder;

            // A count mismatch, for example 12 cached entries for 13 slots, discards the cache and
            // rebuilds every entry.
            bool tooFewOverrides = _attachmentOverrides == null || _attachmentOverrides.Length != drawOrder.Count;

            if( tooFewOverrides )
                _attachmentOverrides = new AttachmentOverride[drawOrder.Count];
            else
            {
                // With a matching cache and _updateEachFrame off, the regions set during the last
                // rebuild simply stay on the attachments.
                if( !_updateEachFrame )
                    return;
            }

            for( int i = 0; i < drawOrder.Count; i++ )
            {
                Slot slot = drawOrder.Items[i];
                // Empty slots have a null attachment; both helpers then leave it alone, and in the
                // rebuild branch the slot is skipped before its name is read.
                Attachment attachment = slot.attachment;

                if( !tooFewOverrides && _attachmentOverrides[i]?.Attachment == attachment )
                {
                    //no change
                    if( _attachmentOverrides[i] == null )
                    {
                        continue;
                    }
                    // The attachment now at position i is the one its cached region was built for; a
                    // draw-order change or a swapped attachment takes the rebuild branch instead.
                    SetAttachmentRendererObject( attachment, _attachmentOverrides[i].OverrideAtlasRegion );
                }
                else
                {
                    object rendererObject = GetAttachmentRendererObject( attachment );
                    // Null for an empty slot, an unknown attachment type, or a mesh attachment
                    // while renderMeshes is off; such a position's cache entry stays as it is.
                    if( rendererObject == null )
                    {
                        //no change
                        continue;
                    }

                    // The first entry with a matching name wins; attachments without an entry get
                    // _originalMaterial.
                    var overrideMaterialInfo = _materialOverrides.FirstOrDefault( mo => mo.AttachmentName == attachment.Name );
                    Material overrideMaterial = overrideMaterialInfo != null ? overrideMaterialInfo.OverrideMaterial : _originalMaterial;

                    // Only the page's rendererObject is filled in; the region's other fields keep
                    // their defaults.
                    AtlasRegion overrideAtlasRegion = new AtlasRegion();
                    overrideAtlasRegion.page = new AtlasPage();
                    overrideAtlasRegion.page.rendererObject = overrideMaterial;

                    _attachmentOverrides[i] = new AttachmentOverride();
                    _attachmentOverrides[i].Attachment = attachment;
                    _attachmentOverrides[i].OverrideAtlasRegion = overrideAtlasRegion;

                    SetAttachmentRendererObject( attachment, overrideAtlasRegion );
                }
            }
        }

        /// <summary>
        /// Other attachment types, and a null attachment, are left untouched.
        /// </summary>
        private void SetAttachmentRendererObject( Attachment attachment, object rendererObject )
        {
            RegionAttachment _regionAttachment = attachment as RegionAttachment;
            if( _regionAttachment != null )
            {
                _regionAttachment.RendererObject = rendererObject;
            }
            else
            {
                MeshAttachment _meshAttachment = attachment as MeshAttachment;
                if( _meshAttachment != null )
                {
                    _meshAttachment.RendererObject = rendererObject;
                }
                else
                {
                    SkinnedMeshAttachment _skinnedMeshAttachment = attachment as SkinnedMeshAttachment;
                    if( _skinnedMeshAttachment != null )
                    {
                        _skinnedMeshAttachment.RendererObject = rendererObject;
                    }
                    else
                    {
                        //unknown attachment
                    }
                }
            }
        }

        private object GetAttachmentRendererObject( Attachment attachment )
        {
            object rendererObject = null;

            RegionAttachment _regionAttachment = attachment as RegionAttachment;
            if( _regionAttachment != null )
            {
                rendererObject = _regionAttachment.RendererObject;
            }
            else
            {
                // With renderMeshes off only region attachments are overridden; mesh attachments
                // return null and are skipped.
                if( !_skeletonRenderer.renderMeshes )
                {
                    //we don't need to update mesh related rendererObject
                    return rendererObject;
                }

                MeshAttachment _meshAttachment = attachment as MeshAttachment;
                if( _meshAttachment != null )
                {
                    rendererObject = _meshAttachment.RendererObject;
                }
                else
                {
                    SkinnedMeshAttachment _skinnedMeshAttachment = attachment as SkinnedMeshAttachment;
                    if( _skinnedMeshAttachment != null )
                    {
                        rendererObject = _skinnedMeshAttachment.RendererObject;
                    }
                    else
                    {
                        //unknown attachment
                        return rendererObject;
                    }
                }
            }

            return rendererObject;
        }

        void Reset()
        {
            // Reset runs when the component is added or reset in the inspector, and fills the
            // reference from the required SkeletonRenderer.
            _skeletonRenderer = GetComponent<SkeletonRenderer>();
        }
    }
}
