/*
 * Drives an NPC's on-screen look from its controller's events. Body and mask models are switched
 * on or off with SetActive, the card display object is shown or hidden, and mesh and card sprite
 * colours are tinted. Start fills any unset references from the NPCController, subscribes four
 * listeners and sets the starting look: body and mask shown, card hidden. OnDestroy removes the
 * same four listeners. A mask reveal swaps the mask for the card, chasing tints the body, death
 * greys the body, mask and card, and a mask reset restores the starting look and normalColor.
 */
using UnityEngine;

namespace PokerFace
{
    /// <summary>
    /// NPC视觉效果控制 - 支持3D模型的显示/隐藏
    /// </summary>
    public class NPCVisuals : MonoBehaviour
    {
        [Header("组件引用")]
        public NPCController npcController;
        /// <summary>
        /// This is never filled in automatically. When it is left unassigned, card show/hide,
        /// SetCard and card sprite tinting are all skipped.
        /// </summary>
        public UI.CardDisplay cardDisplay;

        /// <summary>
        /// Start copies these four from the controller only while they are still null, so Inspector
        /// assignments win there. The chase, death and reset handlers re-read the renderers from
        /// the controller whenever it exists, which overwrites them.
        /// </summary>
        [Header("3D模型引用（可选，会自动从NPCController获取）")]
        [Tooltip("Body 3D模型")]
        public GameObject bodyObject;
        [Tooltip("Mask 3D模型")]
        public GameObject maskObject;
        [Tooltip("Body上的MeshRenderer")]
        public MeshRenderer bodyMeshRenderer;
        [Tooltip("Mask上的MeshRenderer")]
        public MeshRenderer maskMeshRenderer;

        [Header("追逐视觉效果")]
        [Tooltip("追逐时的颜色")]
        public Color chasingColor = new Color(1f, 0.5f, 0.5f);
        [Tooltip("正常颜色")]
        public Color normalColor = Color.white;

        private void Start()
        {
            // Falls back to an NPCController on the same GameObject. If none is found, no events
            // are subscribed and only the starting visibility is applied.
            if (npcController == null)
            {
                npcController = GetComponent<NPCController>();
            }

            if (npcController != null)
            {
                // 从NPCController获取模型引用
                if (bodyObject == null)
                {
                    bodyObject = npcController.bodyObject;
                }
                if (maskObject == null)
                {
                    maskObject = npcController.maskObject;
                }
                if (bodyMeshRenderer == null)
                {
                    bodyMeshRenderer = npcController.bodyRenderer;
                }
                if (maskMeshRenderer == null)
                {
                    maskMeshRenderer = npcController.maskRenderer;
                }

                // 订阅事件
                npcController.OnMaskRevealed.AddListener(OnMaskRevealed);
                npcController.OnStartChasing.AddListener(OnStartChasing);
                npcController.OnDeath.AddListener(OnDeath);
                // ResetVisuals is used directly as the mask-reset listener, so calling it from
                // code gives the same result as a reset event.
                npcController.OnMaskReset.AddListener(ResetVisuals);
            }

            // 初始状态：显示身体，隐藏牌，Mask也显示（未摘下前）
            SetBodyVisible(true);
            SetMaskVisible(true);  // 未摘下面具前显示Mask
            SetCardVisible(false);
        }

        /// <summary>
        /// This handler is reached only through the listener added in Start, which is added only
        /// when npcController is non-null, so CurrentCard is read without a null check.
        /// </summary>
        private void OnMaskRevealed()
        {
            // NPC摘掉面具时：隐藏Mask，显示牌
            SetMaskVisible(false);
            SetCardVisible(true);

            // 显示NPC的卡牌
            if (cardDisplay != null)
            {
                cardDisplay.SetCard(npcController.CurrentCard);
            }
        }

        private void OnStartChasing()
        {
            // 追逐时改变颜色
            if (npcController != null)
            {
                // The renderer is re-read on every chase start. A renderer assigned in the
                // Inspector is replaced by the controller's, and if the controller's is null no
                // tint is applied.
                bodyMeshRenderer = npcController.bodyRenderer;
            }
            if (bodyMeshRenderer != null)
            {
                SetMeshRendererColor(bodyMeshRenderer, chasingColor);
            }
        }

        /// <summary>
        /// Uses a fixed mid-grey with alpha 0.5 rather than a field. The card is tinted through the
        /// SpriteRenderer on the CardDisplay object itself, if it has one.
        /// </summary>
        private void OnDeath()
        {
            // 死亡时变灰
            Color deadColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            
            if (npcController != null)
            {
                bodyMeshRenderer = npcController.bodyRenderer;
                maskMeshRenderer = npcController.maskRenderer;
            }

            if (bodyMeshRenderer != null)
            {
                SetMeshRendererColor(bodyMeshRenderer, deadColor);
            }
            if (maskMeshRenderer != null)
            {
                SetMeshRendererColor(maskMeshRenderer, deadColor);
            }

            if (cardDisplay != null)
            {
                SpriteRenderer cardSprite = cardDisplay.GetComponent<SpriteRenderer>();
                if (cardSprite != null)
                {
                    cardSprite.color = deadColor;
                }
            }
        }

        /// <summary>
        /// 设置身体3D模型可见性
        /// </summary>
        public void SetBodyVisible(bool visible)
        {
            // Pulls the model from the controller lazily, so the call also works before Start has
            // run. With neither one assigned it does nothing.
            if (npcController != null && bodyObject == null)
            {
                bodyObject = npcController.bodyObject;
            }

            if (bodyObject != null)
            {
                bodyObject.SetActive(visible);
            }
        }

        /// <summary>
        /// 设置Mask 3D模型可见性
        /// </summary>
        public void SetMaskVisible(bool visible)
        {
            if (npcController != null && maskObject == null)
            {
                maskObject = npcController.maskObject;
            }

            if (maskObject != null)
            {
                maskObject.SetActive(visible);
            }
        }

        /// <summary>
        /// 设置卡牌可见性
        /// </summary>
        public void SetCardVisible(bool visible)
        {
            if (cardDisplay != null)
            {
                // Toggles the whole CardDisplay GameObject, so every child renderer and text is
                // shown or hidden with it.
                cardDisplay.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// The body, mask and card sprite greyed in OnDeath all get normalColor back.
        /// </summary>
        public void ResetVisuals()
        {
            SetBodyVisible(true);
            SetMaskVisible(true);  // 死亡重生后显示面具
            SetCardVisible(false);
            
            // 恢复颜色
            if (npcController != null)
            {
                // Re-read here so the colours land on the same renderers that OnDeath greyed.
                bodyMeshRenderer = npcController.bodyRenderer;
                maskMeshRenderer = npcController.maskRenderer;
            }
            if (bodyMeshRenderer != null)
            {
                SetMeshRendererColor(bodyMeshRenderer, normalColor);
            }
            if (maskMeshRenderer != null)
            {
                SetMeshRendererColor(maskMeshRenderer, normalColor);
            }
            SpriteRenderer cardSprite = cardDisplay != null ? cardDisplay.GetComponent<SpriteRenderer>() : null;
            if (cardSprite != null)
            {
                cardSprite.color = normalColor;
            }
        }

        /// <summary>
        /// 设置MeshRenderer的颜色
        /// </summary>
        private void SetMeshRendererColor(MeshRenderer renderer, Color color)
        {
            if (renderer == null) return;
            
            // Renderer.materials returns per-renderer material instances, so the tint affects only
            // this renderer and not other objects that share the material. _Color is checked
            // first, and a material with neither _Color nor _BaseColor keeps its colour.
            foreach (var mat in renderer.materials)
            {
                if (mat.HasProperty("_Color"))
                {
                    mat.color = color;
                }
                else if (mat.HasProperty("_BaseColor"))
                {
                    mat.SetColor("_BaseColor", color);
                }
            }
        }

        private void OnDestroy()
        {
            // Mirrors the four AddListener calls in Start. Without it, the controller's events
            // would keep calling into this destroyed component.
            if (npcController != null)
            {
                npcController.OnMaskRevealed.RemoveListener(OnMaskRevealed);
                npcController.OnStartChasing.RemoveListener(OnStartChasing);
                npcController.OnDeath.RemoveListener(OnDeath);
                npcController.OnMaskReset.RemoveListener(ResetVisuals);
            }
        }
    }
}
