/*
 * Holds one student's id, name, phone and member card number, all as strings.
 */
namespace TouchCashier.Model
{
    /// <summary>
    /// 学生模型
    /// </summary>
    public class StudentModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string MemberCard { get; set; }
    }
}
