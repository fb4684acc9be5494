/*
 * Holds one alert for display: its identity, sender, title, HTML body, sent and expiry times in
 * UTC, a preformatted local sent date, visibility and the id of the chosen answer. An instance is
 * built empty, copied from another AlertModel through Clone, or filled from a
 * Rainbow.Model.AlertMessage. Each of these paths runs the parameterless constructor first, so
 * Answers always starts with NorsalorCore.MAX_ANSWERS_POSSIBLE blank entries. Data properties are
 * set through SetProperty, while AnswerCommand is a plain field assignment.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Norsalor.Common.Model
{
    public class AlertModel : ObservableObject
    {
        private string m_alertID;
        private string m_alertIdentifier;
        private string m_alertFromJiD;
        private string m_alertTitle;
        private string m_alertHtmlBody;
        private string m_mainColor;
        private string m_alertDisplayDate; // String corresponding to date local time
        private DateTime m_sent;
        private DateTime m_expirationDate;
        private DateTime m_closedDate;
        private bool m_isVisible; 
        private ObservableCollection<AnswerModel> m_answers;
        private string m_answerIdSelected;

        /// <summary>
        /// The source message is kept next to the values copied out of it.
        /// </summary>
        private Rainbow.Model.AlertMessage m_messageAlert;
        public Rainbow.Model.AlertMessage MessageAlert
        {
            get { return m_messageAlert; }
            set { SetProperty(ref m_messageAlert, value); }
        }

        public string AlertId
        {
            get { return m_alertID; }
            set { SetProperty(ref m_alertID, value); }
        }
        public string AlertIdentifier
        {
            get { return m_alertIdentifier; }
            set { SetProperty(ref m_alertIdentifier, value); }
        }
        public string AlertFromJid
        {
            get { return m_alertFromJiD; }
            set { SetProperty(ref m_alertFromJiD, value); }
        }
        public string AlertTitle
        {
            get { return m_alertTitle; }
            set { SetProperty(ref m_alertTitle, value); }
        }

        public string AlertHtmlBody
        {
            get { return m_alertHtmlBody; }
            set { SetProperty(ref m_alertHtmlBody, value); }
        }

        public string MainColor
        {
            get { return m_mainColor; }
            set { SetProperty(ref m_mainColor, value); }
        }
        public DateTime Sent
        {
            get { return m_sent; }
            set { SetProperty(ref m_sent, value); }
        }
        public string AlertDisplayDate
        {
            get { return m_alertDisplayDate; }
            set { SetProperty(ref m_alertDisplayDate, value); }
        }
        
        public DateTime ExpirationDate
        {
            get { return m_expirationDate; }
            set { SetProperty(ref m_expirationDate, value); }
        }

        public DateTime ClosedDate
        {
            get { return m_closedDate; }
            set { SetProperty(ref m_closedDate, value); }
        }
        public bool IsVisible
        {
            get { return m_isVisible; }
            set { SetProperty(ref m_isVisible, value); }
        }

        public ObservableCollection<AnswerModel> Answers
        {
            get { return m_answers; }
            set { SetProperty(ref m_answers, value); }
        }

        public string AnswerIdSelected
        {
            get { return m_answerIdSelected; }
            set { SetProperty(ref m_answerIdSelected, value); }
        }
        private ICommand m_answerCommand;
        public ICommand AnswerCommand
        {
            get { return m_answerCommand; }
            set { m_answerCommand = value; }
        }

        /// <summary>
        /// Fills Answers with MAX_ANSWERS_POSSIBLE placeholder AnswerModel items whose Id and Text
        /// are null. For example, a limit of 3 gives three blank slots.
        /// </summary>
        public AlertModel()
        {
            Answers = new ObservableCollection<AnswerModel>();
            for (int indice = 0; indice < NorsalorCore.MAX_ANSWERS_POSSIBLE; indice++)
            {
                Answers.Add(new AnswerModel());
            }
        }

        /// <summary>
        /// Copies MessageAlert and the scalar fields from source onto destination. Answers,
        /// MainColor and AnswerCommand are not copied, so the destination keeps its own values for
        /// those. Each copy goes through a property setter and so through SetProperty.
        /// </summary>
        public static void Clone(ref AlertModel destination, AlertModel source)
        {

            destination.MessageAlert= source.MessageAlert;
            destination.AlertId = source.AlertId;
            destination.AlertIdentifier = source.AlertIdentifier;
            destination.AlertFromJid = source.AlertFromJid;
            destination.IsVisible = source.IsVisible;
            destination.AnswerIdSelected = source.AnswerIdSelected;

            destination.Sent = source.Sent;
            destination.AlertDisplayDate = source.AlertDisplayDate;
            destination.ExpirationDate = source.ExpirationDate;
            destination.ClosedDate = source.ClosedDate;
            destination.AlertTitle = source.AlertTitle;
            destination.AlertHtmlBody = source.AlertHtmlBody;

        }

        /// <summary>
        /// this() runs first and builds the placeholder answers, then Clone overwrites the copied
        /// fields. The local alias exists because this cannot be passed by ref inside a class.
        /// </summary>
        public AlertModel(AlertModel alertModel) : this()
        {
            AlertModel destination = this;
            Clone(ref destination, alertModel);
         }

        /// <summary>
        /// Identity and sender come straight from the message. The alert starts visible, with an
        /// empty string as the selected answer id.
        /// </summary>
        public AlertModel(Rainbow.Model.AlertMessage alertMessage) : this()
        {
            MessageAlert = alertMessage;
            AlertId = alertMessage.Id;
            AlertIdentifier = alertMessage.Identifier;
            AlertFromJid = alertMessage.FromJid;
            IsVisible = true;
            AnswerIdSelected = "";

            DateTime sentLocal = alertMessage.Sent;
            // ToUniversalTime treats a DateTime whose Kind is Unspecified as local time, and
            // returns a value that is already UTC unchanged.
            Sent = sentLocal.ToUniversalTime();

            sentLocal = alertMessage.Sent.ToLocalTime();
            // "f" is the full date with short time pattern. With the invariant culture, day and
            // month names come out in English whatever the user's locale.
            AlertDisplayDate = sentLocal.ToString("f", System.Globalization.CultureInfo.InvariantCulture);

            DateTime expirationDateLocal = alertMessage.Info.Expires;
            // Expiry is stored in UTC by the same conversion as Sent.
            ExpirationDate = expirationDateLocal.ToUniversalTime();
            // ClosedDate starts at DateTime.MinValue until something sets a close time.
            ClosedDate = DateTime.MinValue;
        }
    }
}
