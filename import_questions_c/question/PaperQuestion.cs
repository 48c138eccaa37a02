/*
 * Turns a document's q_/a_/e_ bookmarks into a question tree. build groups bookmarks by their
 * 32-character id, one question per id, and puts the a_ and e_ bookmarks on its answer and
 * explanations nodes. It then sorts the questions by position and nests each under the nearest
 * earlier question whose q_ bookmark spans it, naming them with dotted ordinals. isCurrentQuestion
 * finds a question or subquestion by id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Tools.Word;

namespace import_questions_c.question
{
    /// <summary>
    /// 试卷树: 根节点的 children 是试题, 试题的 children 是小题; answer 和 explanations 是试题的答案和解析
    /// </summary>
    public class PaperQuestion
    {
        public string id;
        public string name;
        public List<PaperQuestion> children = new List<PaperQuestion>();
        public PaperQuestion answer;
        public PaperQuestion explanations;
        public string docUrl;
        public string htmlDocUrl;
        public string wholeDocUrl;
        public int rangeStart;
        public int rangeEnd;
        private Bookmark bookmark;

        public string getName()
        {
            return name;
        }

        public bool bookmarkExists()
        {
            return bookmark != null;
        }

        public Bookmark getBookmark()
        {
            return bookmark;
        }

        /// <summary>
        /// 本题或者该id的小题, 否则为null
        /// </summary>
        public PaperQuestion isCurrentQuestion(string id)
        {
            if (this.id == id)
            {
                return this;
            }
            foreach (PaperQuestion child in children)
            {
                PaperQuestion question = child.isCurrentQuestion(id);
                if (question != null)
                {
                    return question;
                }
            }
            return null;
        }

        /// <summary>
        /// 由文档的书签 q_/a_/e_ + 32位id 生成试卷树: 每个id一道题, q_书签在另一题q_书签之内的是它的小题,
        /// 名字是题号 (1, 2, 2.1 …)
        /// </summary>
        public static PaperQuestion build(Document document)
        {
            Dictionary<string, PaperQuestion> questions = new Dictionary<string, PaperQuestion>();
            foreach (Bookmark bookmark in document.Controls.OfType<Bookmark>())
            {
                // A name that is not exactly q_, a_ or e_ plus 32 word characters is skipped, so
                // other bookmarks never enter the tree.
                Match match = Regex.Match(bookmark.Name, @"^(q|a|e)_(\w{32})$");
                if (!match.Success)
                {
                    continue;
                }
                string id = match.Groups[2].Value;
                if (!questions.ContainsKey(id))
                {
                    // Answer and explanations are created up front, so firstBookmark can read
                    // their bookmarks with no null check.
                    questions[id] = new PaperQuestion { id = id, answer = new PaperQuestion(), explanations = new PaperQuestion() };
                }
                PaperQuestion question = questions[id];
                PaperQuestion part = match.Groups[1].Value == "q" ? question : match.Groups[1].Value == "a" ? question.answer : question.explanations;
                part.bookmark = bookmark;
            }

            PaperQuestion root = new PaperQuestion();
            // 题号顺序的祖先链: 能包含下一题的题
            List<PaperQuestion> parents = new List<PaperQuestion>();
            // Sorting by start, then longest end first, puts a question before any question nested
            // in it, even when both start at the same position. A question without a q_ bookmark
            // is placed by its a_ or e_ bookmark.
            foreach (PaperQuestion question in questions.Values.OrderBy(q => q.firstBookmark().Start).ThenByDescending(q => q.firstBookmark().End))
            {
                while (parents.Count > 0 && !parents.Last().holds(question))
                {
                    parents.RemoveAt(parents.Count - 1);
                }
                PaperQuestion parent = parents.Count > 0 ? parents.Last() : root;
                parent.children.Add(question);
                // Example: q_ spans A 0–100, B 10–40, C 50–60 and D 120–130 give A "1" and B
                // "1.1". C becomes "1.2" because B is popped and A holds C. D becomes "2" because
                // C and A are popped and the parent is the root.
                question.name = (parent == root ? "" : parent.name + ".") + parent.children.Count;
                parents.Add(question);
            }
            return root;
        }

        private Bookmark firstBookmark()
        {
            return bookmark ?? answer.bookmark ?? explanations.bookmark;
        }

        private bool holds(PaperQuestion question)
        {
            // Both q_ bookmarks are needed, so a question with only a_/e_ bookmarks can neither
            // hold subquestions nor be one.
            return bookmark != null && question.bookmark != null && question.bookmark.Start >= bookmark.Start && question.bookmark.End <= bookmark.End;
        }
    }
}
