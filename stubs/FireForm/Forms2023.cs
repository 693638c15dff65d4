// Stand-in for the host program's 2023 form types (FireFormInterfaces.Forms2023 and
// FireFormData.Forms2023): the host is not available on these machines, so each form holds the
// same few fields and turns them into FieldData the way the host does, named property + "#".
using System.Collections.Generic;
using FireFormInterfaces;

namespace FireFormInterfaces.Forms2023
{
    public interface IW_2G { }
    public interface IW_2C { }
    public interface I_5498 { }
    public interface I_1099_PATR { }
    public interface I_1099_A { }
    public interface I_1099_G { }
}

namespace FireFormData.Forms2023
{
    using FireFormInterfaces.Forms2023;

    public abstract class Form2023
    {
        public string RecipientName { get; set; }
        public string RecipientTIN { get; set; }
        public string Box1 { get; set; }
        public string Box2 { get; set; }
        public string Box3 { get; set; }

        public List<FieldData> ToFieldData()
        {
            return new List<FieldData>
            {
                new FieldData { Name = "RecipientName#", Value = RecipientName ?? "" },
                new FieldData { Name = "RecipientTIN#", Value = RecipientTIN ?? "" },
                new FieldData { Name = "Box1#", Value = Box1 ?? "" },
                new FieldData { Name = "Box2#", Value = Box2 ?? "" },
                new FieldData { Name = "Box3#", Value = Box3 ?? "" },
            };
        }
    }

    public class W_2G : Form2023, IW_2G { }
    public class W_2C : Form2023, IW_2C { }
    public class _5498 : Form2023, I_5498 { }
    public class _1099_PATR : Form2023, I_1099_PATR { }
    public class _1099_A : Form2023, I_1099_A { }
    public class _1099_G : Form2023, I_1099_G { }
}
