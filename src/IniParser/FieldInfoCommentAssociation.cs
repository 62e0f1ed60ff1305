using System.Reflection;

namespace IniParser
{
    /// <summary>
    /// Class designed to hold both a <see cref="System.Reflection.FieldInfo" /> object along with
    /// a string for the field's description.
    /// </summary>
    public class FieldInfoCommentAssociation
    {
        /// <summary>
        /// The <see cref="FieldInfo" /> object.
        /// </summary>
        public FieldInfo FieldInfo;

        /// <summary>
        /// The comment.
        /// </summary>
        public string Comment;

        /// <summary>
        /// ConfigManager stores only static fields here, so callers can pass any object as the
        /// GetValue and SetValue target.
        /// </summary>
        public FieldInfoCommentAssociation(FieldInfo fieldInfo, string comment)
        {
            FieldInfo = fieldInfo;

            Comment = comment;
        }
    }
}
