/*
 * Static helpers for sending mail and mapping invoice text to codes. sendEmail sends a plain-text
 * message with optional file attachments through a fixed SMTP account and reports success as a
 * bool. getFplx turns an invoice type name into a two-digit code, and getConverFplx turns that
 * code into a one-digit code, so the two can be chained. getSjlx reduces a data-type name to "1"
 * or "2".
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DALREMEX
{
    class Tools
    {
        /// <summary>
        /// 发送邮箱
        /// </summary>
        /// <param name="mailSubject">邮箱主题</param>
        /// <param name="mailBody">邮箱内容</param>
        /// <param name="attachmentsPath">邮箱附件</param>
        /// <returns></returns>
        public static bool sendEmail(string mailSubject, string mailBody, string[] attachmentsPath)
        {
            // Every failure, whether building the message, attaching files or sending, ends in a
            // false return. No exception leaves this method.
            try
            {
                string address = "sender@mail.example";
                string password = "<SMTP_PASSWORD>";
                string host = "smtp.163.com";
                string[] colAddress = { "sender@mail.example" };//收件人
             
                System.Net.Mail.MailAddress from = new System.Net.Mail.MailAddress(address);
                System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
                // The recipient list is fixed in code, so every call mails the same addresses.
                if (colAddress != null)
                {
                    for (int i = 0; i < colAddress.Length; i++)
                    {
                        msg.To.Add(colAddress[i].ToString());
                    }
                }
                msg.From = from;

                msg.Subject = mailSubject;//邮件标题
                // The subject is encoded as UTF-8, while the body uses Encoding.Default, which
                // depends on the runtime and the system code page.
                msg.SubjectEncoding = Encoding.UTF8;//邮件标题编码

                msg.Body = mailBody;//邮件内容
                msg.BodyEncoding = System.Text.Encoding.Default;//邮件内容编码

                msg.Priority = System.Net.Mail.MailPriority.High;//邮件优先级

                msg.IsBodyHtml = false;//是否是HTML邮件
                //添加附件
                try
                {
                    // A null or empty array sends no attachments. If any path cannot be opened,
                    // the method returns false before anything is sent.
                    if (attachmentsPath != null && attachmentsPath.Length > 0)
                    {
                        System.Net.Mail.Attachment data = null;
                        foreach (string attachmentPath in attachmentsPath)
                        {
                            data = new System.Net.Mail.Attachment(attachmentPath);
                            //添加邮件附件
                            msg.Attachments.Add(data);
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                // Only credentials and host are set, so the port and SSL settings keep the
                // SmtpClient defaults.
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                //授权码
                client.Credentials = new System.Net.NetworkCredential(address, password);
                //SMTP服务器
                client.Host = host;
                try
                {
                    client.Send(msg);
                    // Returns true only once Send has completed without throwing.
                    return true;
                }
                catch (Exception)
                {
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// 转换发票类型
        /// </summary>
        /// <param name="fplxName"></param>
        /// <returns>编码类型</returns>
        public static string getFplx(string fplxName)
        {
            // The match is exact, ordinal and on the full name. Any name other than the seven
            // listed yields "", and a null name throws NullReferenceException.
            string fplx = "";
            if (fplxName.Equals("增值税专用发票"))
            {
                fplx = "01";
            }
            else if (fplxName.Equals("机动车销售统一发票"))
            {
                fplx = "03";
            }
            else if (fplxName.Equals("增值税普通发票"))
            {
                fplx = "04";
            }
            else if (fplxName.Equals("增值税普通发票（电子）"))
            {
                fplx = "10";
            }
            else if (fplxName.Equals("增值税普通发票（卷票）"))
            {
                fplx = "11";
            }
            else if (fplxName.Equals("二手车销售统一发票"))
            {
                fplx = "15";
            }
            else if (fplxName.Equals("海关缴款书"))
            {
                // getConverFplx has no entry for "17", so this code passes through that method
                // unchanged.
                fplx = "17";
            }
            return fplx;
        }


        /// <summary>
        /// 转换外系统的发票类型CODE
        /// </summary>
        /// <param name="fplx"></param>
        /// <returns></returns>
        public static string getConverFplx(string fplx)
        {
            // Unlisted codes, including "17" and "", are returned unchanged. For example,
            // getFplx("增值税普通发票") gives "04", and getConverFplx("04") then gives "3".
            if (fplx.Equals("01"))
            {
                fplx = "1";
            }
            else if (fplx.Equals("03"))
            {
                fplx = "2";
            }
            else if (fplx.Equals("04"))
            {
                fplx = "3";
            }
            else if (fplx.Equals("10"))
            {
                fplx = "4";
            }
            else if (fplx.Equals("11"))
            {
                fplx = "5";
            }
            else if (fplx.Equals("15"))
            {
                fplx = "6";
            }
            return fplx;
        }

        /// <summary>
        /// TYPE：类型 进项1  销项2
        /// </summary>
        /// <param name="sjlxName"></param>
        /// <returns></returns>
        public static string getSjlx(string sjlxName)
        {
            string sjlx = "";
            // Only the exact text 进项票 gives "1". Every other string, even "", gives "2", and a
            // null argument throws.
            if (sjlxName.Equals("进项票"))
            {
                sjlx = "1";
            }
            else
            {
                sjlx = "2";
            }
            return sjlx;
        }
    }
}
