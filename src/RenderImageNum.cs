/*
 * Draws a non-negative integer as a row of UI Images, one per digit, using sprites from Resources
 * whose names are the digit characters. Render loads the sprite set on first use and lays out the
 * digits. The row is centred on the parent unless isLeftJust is set. Image objects are created
 * only when more digits are needed than ever before; otherwise existing ones are reused or hidden.
 * StartAnim makes the currently shown digits blink.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RenderImageNum : MonoBehaviour 
{
    [System.Serializable]
    public struct TextNumRenderData
    {
        public string filename;
        public Transform parent;
        public Vector2 size;
        public float justification;

        public TextNumRenderData(string filename, Transform parent, Vector2 size, float justification)
        {
            this.filename = filename;
            this.parent = parent;
            this.size = size;
            this.justification = justification;
        }

        public void ChangeFileName(string fileName)
        {
            this.filename = fileName;
        }
    }

    /// <summary>
    /// Keeps one digit's GameObject together with its RectTransform and Image, so reuse needs no
    /// component lookups.
    /// </summary>
    private struct CreateData
    {
        public GameObject imageObject;
        public RectTransform rect;
        public Image image;
    }

    private const string path = "UI/Textures/NumberTexture/";

    /// <summary>
    /// digit counts positions during one Rendering pass; oldDigit holds the most positions ever
    /// created, which matches createList.Count.
    /// </summary>
    private int digit = 0;
    private int oldDigit = 0;

    private Sprite[] sprites;

    [SerializeField]
    private TextNumRenderData data;

    [SerializeField]
    private bool isLeftJust = false;

    List<CreateData> createList = new List<CreateData>();

    private float waitTime = 0f;
    private int flashCount = 0;

    private bool isAnimation = false;


    private CreateData Create(Sprite sprite)
    {
        var imageObject = new GameObject();
        imageObject.name = path + data.filename + "_" + sprite.name;
        imageObject.transform.SetParent(data.parent);
        var rect = imageObject.AddComponent<RectTransform>();

        imageObject.transform.localPosition = Vector3.one;
        rect.sizeDelta = new Vector2(data.size.x, data.size.y);
        rect.localScale = new Vector3(1f, 1f, 1f);
        rect.localRotation = Quaternion.identity;

        var image = imageObject.AddComponent<Image>();
        image.sprite = sprite;

        image.raycastTarget = false;

        var createdData = new CreateData()
        {
            rect = rect,
            image = image,
            imageObject = imageObject
        };

        return createdData;
    }

    private void Load()
    {
        // Sprites load once here; SetFileName loads those of a new file.
        if (sprites == null)
        {
            createList.Clear();
            sprites = Resources.LoadAll<Sprite>(path + data.filename);
        }
    }


    private void Rendering(string text)
    {
        // テキストの長さのテキストの長さが偶数か奇数かのフラグ
        var isEven = text.Length % 2 == 0;

        // 画像の描画開始位置
        Vector3 start;

        // テキストの半分のサイズのアジャスト
        float adjust = data.justification / 2f * (text.Length - 1);

        // Each digit advances by size.x minus justification, and adjust adds back half of the
        // total overlap to keep the row centred. With size.x 40, justification 10 and 3 digits:
        // adjust = 10/2*2 = 10 and start = -40+10 = -30, giving positions -30, 0 and 30.
        if (!isLeftJust)
        {
            if (isEven)
            {
                int half = text.Length / 2;
                // Even example with size.x 40 and justification 0 for 2 digits: half = 1 and start
                // = -40+20 = -20, giving positions -20 and 20.
                start = new Vector3(data.size.x * half * -1 + (data.size.x / 2f) + adjust, 0f, 0f);
            }
            else
            {
                int half = text.Length / 2;
                start = new Vector3(data.size.x * half * -1 + adjust, 0f, 0f);
            }
        }
        else
        {
            // A left-justified row starts at x 0 and grows to the right.
            start = new Vector3(0f, 0f, 0f);
        }

        // All existing images are hidden first, so positions beyond the new length stay off.
        for (int i = 0; i < createList.Count; i++)
        {
            createList[i].imageObject.SetActive(false);
        }


        for (int i = 0; i < text.Length; i++)
        {
            var sprite = System.Array.Find(sprites, s => s.name == text[i].ToString());

            digit++;

            // A new Image is made only for a position beyond the largest count so far. Lower
            // positions reuse createList[i] and get a new sprite, position and name.
            if (digit > oldDigit)
            {
                oldDigit = digit;

                var createdData = Create(sprite);
                createdData.rect.anchoredPosition = new Vector3(start.x + (data.size.x - data.justification) * i, 0f, 0f);
                createList.Add(createdData);
            }
            else
            {
                var createdData = createList[i];
                createdData.imageObject.SetActive(true);
                createdData.rect.anchoredPosition = new Vector3(start.x + (data.size.x - data.justification) * i, 0f, 0f);
                createdData.image.sprite = sprite;
                createdData.rect.name = path + data.filename + "_" + sprite.name;
            }
        }
        // Reset here so the next call counts from zero again.
        digit = 0;
    }

    /// <summary>
    /// レンダリング関数。フォントの描画を行います。
    /// </summary>
    /// <param name="score">レンダリングするテキスト</param>
    public void Render(int score)
    {
        // Negative values are ignored, so the previously shown number stays on screen.
        if (score <= -1) return;

        Load();
        Rendering(score.ToString());
    }

    /// <summary>
    /// テキストのスケールを点滅させるアニメーションを開始させます。
    /// </summary>
    public void StartAnim()
    {
        if (isAnimation) return;
        StartCoroutine(FlashAnimation());
    }

    public bool IsAnimation()
    {
        return isAnimation;
    }

    /// <summary>
    /// Reloads sprites for the new file right away; digits already shown keep their old sprites
    /// until the next Render.
    /// </summary>
    public void SetFileName(string fileName)
    {
        data.ChangeFileName(fileName);
        sprites = Resources.LoadAll<Sprite>(path + data.filename);
    }


    // 点滅用のコルーチン
    private IEnumerator FlashAnimation()
    {
        // Three toggles of 0.1 s each (off, on, off), then everything is forced back on.
        // isAnimation blocks a second start during the run.
        flashCount = 3;
        waitTime = 0.1f;

        isAnimation = true;

        int count = 0;
        bool active = false;

        // Only images active when the blink starts are toggled, so hidden spare digits stay
        // hidden.
        var images = GetComponentsInChildren<Image>();


        for (int i = 0; i < images.Length; i++)
        {
            if (!images[i].gameObject.activeSelf)
            {
                images[i] = null;
            }
        }

        var imageList = new List<Image>(images);
        imageList.RemoveAll(img => img == null);


        while (count < flashCount)
        {
            active = !active;

            for (int i = 0; i < imageList.Count; i++)
            {
                imageList[i].gameObject.SetActive(active);
            }

            yield return new WaitForSeconds(waitTime);
            count++;
        }

        for (int i = 0; i < imageList.Count; i++)
        {
            imageList[i].gameObject.SetActive(true);
        }

        isAnimation = false;
    }
}
