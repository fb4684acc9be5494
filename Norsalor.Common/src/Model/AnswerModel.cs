/*
 * One selectable answer with an id and a text, both set through SetProperty. A new instance has
 * both null, which is how AlertModel builds its blank answer slots.
 */
namespace Norsalor.Common.Model
{
    public class AnswerModel : ObservableObject
    {
        private string m_id;
        private string m_text;

        public string Id
        {
            get { return m_id; }
            set { SetProperty(ref m_id, value); }
        }

        public string Text
        {
            get { return m_text; }
            set { SetProperty(ref m_text, value); }
        }


        public AnswerModel()
        {
            Id = Text = null;
        }

    }
}
