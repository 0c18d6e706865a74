using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.BusinessCard.OCR;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster;

namespace PELDEBEX.Client.Framework.Business
{
    /// <summary>
    /// The business cards of a card file.
    /// </summary>
    public class CardDetail
    {
        public List<CardItem> BusinessCards { get; set; } = new List<CardItem>();
    }

    /// <summary>
    /// One business card: its fields, and where its image lies (TempLoc).
    /// </summary>
    public class CardItem
    {
        public string TempLoc { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public string Title { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
    }

    /// <summary>
    /// An address book category for new contacts.
    /// </summary>
    public class CategoryItem
    {
    }

    public static class Core
    {
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Adds each card to the signed-in user's address book; on failure shows why and returns false.
        /// </summary>
        public static bool SaveToAddressBook(IWin32Window owner, CardInfo cardInfo)
        {
            try
            {
                foreach (CardItem card in cardInfo.CardDetail.BusinessCards)
                {
                    ServerProvider.Server.AddressBook.Add(Global.Global.LoginUserId, new AddressEntry
                    {
                        Name = card.Name,
                        Company = card.Company,
                        Title = card.Title,
                        Phone = card.Phone,
                        Email = card.Email,
                        Address = card.Address
                    });
                }
                return true;
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to save the business card!", ex);
                PELDEBEXMessageBox.Show(owner, ex.Message, LanguageService.GetString("Common.Message.PopulateFailed.Caption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }
    }
}
