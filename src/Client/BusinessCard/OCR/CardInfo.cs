using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Client.BusinessCard.OCR
{
    /// <summary>
    /// A card file as read: its cards and the folder of their images.
    /// </summary>
    public class CardInfo
    {
        public CardInfo(string tempDir)
        {
            TempDir = tempDir;
        }

        public string TempDir { get; }

        public CardDetail CardDetail { get; set; }
    }

    /// <summary>
    /// Shows each field of each card as a label and an editable box; edits go back into the card.
    /// </summary>
    public class ctrlCardFields : XtraUserControl
    {
        private static readonly string[] m_fields = { "Name", "Company", "Title", "Phone", "Email", "Address" };

        public void showCard(CardInfo cardInfo)
        {
            Controls.Clear();
            int top = 0;
            foreach (CardItem card in cardInfo.CardDetail.BusinessCards)
            {
                foreach (string field in m_fields)
                {
                    System.Reflection.PropertyInfo property = typeof(CardItem).GetProperty(field);
                    Label label = new Label { Text = LanguageService.GetString("Card.Field." + field), Location = new Point(0, top + 3), AutoSize = true };
                    TextBox box = new TextBox { Name = "m_txt" + field, Text = (string)property.GetValue(card), Location = new Point(100, top), Width = 400 };
                    box.TextChanged += delegate { property.SetValue(card, box.Text); };
                    Controls.Add(label);
                    Controls.Add(box);
                    top += 26;
                }
                top += 10;
            }
        }
    }
}
