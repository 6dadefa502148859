/*
 * Swaps the hardware cursor for a procedurally drawn pointer while the mouse is over an
 * interactable Button, and restores the system cursor when it leaves. All instances share one
 * static texture and one static owner. Show records its caller as owner, and Restore resets the
 * cursor only when that same owner asks, so leaving an old button after entering a new one keeps
 * the new cursor. LateUpdate and OnDisable cover cases where no exit event arrives.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EVTATOR.UI
{
    /// <summary>
    /// Указатель интерактивного UI. Использует только EventSystem hover:
    /// не переопределяет overlay, разрешение, window mode и visibility курсора. Курсорный ресурс
    /// общий для всех экземпляров и создаётся без asset dependency.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Button))]
    public sealed class UiPointerCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// The texture is this many pixels square; PointerShape must have this many rows, each
        /// exactly this many characters long, or the indexing fails.
        /// </summary>
        const int CursorSize = 24;

        /// <summary>
        /// Each '1' becomes a fill pixel, each other cell touching a '1', including diagonally,
        /// becomes an outline pixel, and the rest stay transparent.
        /// </summary>
        static readonly string[] PointerShape =
        {
            "100000000000000000000000",
            "110000000000000000000000",
            "111000000000000000000000",
            "111100000000000000000000",
            "111110000000000000000000",
            "111111000000000000000000",
            "111111100000000000000000",
            "111111110000000000000000",
            "111111111000000000000000",
            "111111111100000000000000",
            "111111000000000000000000",
            "110011000000000000000000",
            "100011000000000000000000",
            "000001100000000000000000",
            "000001100000000000000000",
            "000000110000000000000000",
            "000000110000000000000000",
            "000000000000000000000000",
            "000000000000000000000000",
            "000000000000000000000000",
            "000000000000000000000000",
            "000000000000000000000000",
            "000000000000000000000000",
            "000000000000000000000000",
        };

        static Texture2D pointerTexture;
        /// <summary>
        /// The object that last called Show, compared by reference in Restore; it is typed as
        /// object so callers other than this component can use Show and Restore.
        /// </summary>
        static object activeOwner;

        Button button;
        bool pointerInside;

        /// <summary>
        /// Один target получает ровно один компонент. Если компонент уже существует,
        /// возвращается существующий экземпляр.
        /// </summary>
        public static UiPointerCursor Install(GameObject target)
        {
            if (target == null)
            {
                return null;
            }

            UiPointerCursor cursor = target.GetComponent<UiPointerCursor>();
            return cursor == null ? target.AddComponent<UiPointerCursor>() : cursor;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (button is null)
            {
                button = GetComponent<Button>();
            }

            if (button == null || !button.IsInteractable())
            {
                return;
            }

            // Hovering a non-interactable button leaves pointerInside false, so a later exit only
            // calls Restore, which does nothing unless this instance owns the cursor.
            pointerInside = true;
            Show(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            pointerInside = false;
            RestoreDefaultCursor();
        }

        void LateUpdate()
        {
            if (!pointerInside)
            {
                return;
            }

            // A button that turns non-interactable under a still pointer gets no exit event, so
            // the cursor is restored here; pointerInside stays true, and on later frames Restore
            // returns early because the owner is already cleared.
            if (button == null || !button.IsInteractable())
            {
                RestoreDefaultCursor();
            }
        }

        void OnDisable()
        {
            // An object disabled while hovered receives no exit event, so without this the cursor
            // would stay swapped.
            if (pointerInside)
            {
                pointerInside = false;
                RestoreDefaultCursor();
            }
        }

        /// <summary>
        /// Восстанавливает системный курсор, только если этот экземпляр всё ещё является
        /// активным владельцем указателя.
        /// </summary>
        void RestoreDefaultCursor()
        {
            Restore(this);
        }

        public static void Show(object owner)
        {
            if (owner == null)
            {
                return;
            }

            activeOwner = owner;
            // A zero hotspot is the texture's top-left corner, where string row 0 lands.
            Cursor.SetCursor(GetPointerTexture(), Vector2.zero, CursorMode.Auto);
        }

        public static void Restore(object owner)
        {
            if (activeOwner != owner)
            {
                return;
            }

            activeOwner = null;
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        static Texture2D GetPointerTexture()
        {
            if (pointerTexture != null)
            {
                return pointerTexture;
            }

            // HideAndDontSave keeps this runtime texture out of saved scenes and from being
            // unloaded with them; it is built once and then reused from the cache.
            var texture = new Texture2D(CursorSize, CursorSize, TextureFormat.RGBA32, false)
            {
                name = "UI Pointer Cursor",
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave,
            };
            pointerTexture = texture;

            var pixels = new Color32[CursorSize * CursorSize];
            var outline = new Color32(4, 12, 22, 255);
            var fill = new Color32(66, 199, 219, 255);
            for (int row = 0; row < CursorSize; row++)
            {
                for (int x = 0; x < CursorSize; x++)
                {
                    if (PointerShape[row][x] == '1')
                    {
                        // Texture rows count from the bottom, so string row 0 goes to texture row
                        // 23 and row 23 to row 0, keeping the shape upright.
                        pixels[(CursorSize - 1 - row) * CursorSize + x] = fill;
                    }
                    else if (HasFilledNeighbour(x, row))
                    {
                        pixels[(CursorSize - 1 - row) * CursorSize + x] = outline;
                    }
                }
            }

            texture.SetPixels32(pixels);
            texture.Apply(false, false);
            return texture;
        }

        /// <summary>
        /// Scans the 3 by 3 block around (x, y) and skips cells past the edges; the centre cell is
        /// included, but this is only called for '0' cells, so it never matches itself.
        /// </summary>
        static bool HasFilledNeighbour(int x, int y)
        {
            for (int dy = -1; dy <= 1; dy++)
            {
                int ny = y + dy;
                if (ny < 0 || ny >= CursorSize)
                {
                    continue;
                }

                for (int dx = -1; dx <= 1; dx++)
                {
                    int nx = x + dx;
                    if (nx >= 0 && nx < CursorSize && PointerShape[ny][nx] == '1')
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
