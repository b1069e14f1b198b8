/*
 * Shows a long rich-text notice for one pending notification and keeps it pending until the user
 * confirms agreement in a two-button popup. Control enters through the static Show, which either
 * marks the notification read at once or creates the page and calls Initialize. Initialize splits
 * the text into one Text component per line and opens the page. OnAgreeClicked closes the page and
 * opens the popup, whose callback either marks the notification read or calls Show again. The
 * static manager is shared by all instances, while the notification is stored on each instance and
 * read later by the popup callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Menu page for a terms-of-service notice. The notification is completed only when the user agrees
/// in the confirmation popup or when the feature is off. Cancel loops back to a new page.
/// </summary>
public class TermsOfServiceMenuPage : AnimatedMenuPage<TermsOfServiceMenuPage> {
    /// <summary>
    /// Template for the text body. Initialize writes the first line into this component and passes
    /// it as the template for every later line, so whatever it is set up with is the starting point
    /// for all of them. Initialize changes only the text of each component, so any styling that
    /// differs per line has to come from rich-text tags inside the line. If rich text is turned off
    /// on this component, the tags in TosText show up as literal characters. If the field is
    /// unassigned, Initialize fails on the first line, before Open and before any analytics event.
    /// </summary>
    public Text MainText;
    /// <summary>
    /// This field is static and is not assigned in this class. It must be set before Show or
    /// OnAgreeClicked runs, because both paths call Complete on it and would throw a
    /// NullReferenceException while it is null. Every page instance shares this one manager.
    /// </summary>
    public static NotificationsManager notificationsManager;

    /// <summary>
    /// Each line of this literal is rendered by a separate Text component, so a rich-text tag such
    /// as &lt;b&gt;, &lt;i&gt; or &lt;color&gt; must open and close on the same line. A tag left
    /// open at a line break does not carry over to the next component. Tabs and leading spaces
    /// inside a line are kept as typed, because a verbatim string copies them literally. Adding or
    /// removing lines changes how many Text objects Initialize creates.
    /// </summary>
    private const string TosText = @"<b>PRIVAREN OY (LTD.) TERMS OF SERVICE</b>

<i>Effective as of April 28 2016, last edited August 7 2017</i>

These terms of service (the “Terms”) govern your access to and use of Privaren Ltd’s (hereinafter “Privaren” or “us/we”) services, products, applications and websites (collectively the “Services”), so please carefully read them before using the Services. If you do not agree to these Terms, please stop using the Services.
By using the Services you agree to be bound by these Terms and our privacy policy (the “Privacy Policy”) at http://www.tos-contact.example/about/privacy-policy. Parts of the Services may be made available to you subject to additional policies and guidelines that may be posted to our websites and forums (“Sites”) from time to time, and your use of the Services shall be governed also by such policies and guidelines.
These Terms and Privacy Policy, and all policies and guidelines, constitute a legally binding agreement (the “Agreement”) between you and Privaren in relation to your use of the Services.
You represent and warrant that you understand and agree to these Terms and that you are either 18 years of age or more, or you are 13 years of age or more and have your parent(s)’ or legal guardian(s)’ permission to use the Services. The Services are intended for people who are at least 13 years old. Persons under the age of 13 are prohibited from creating user accounts in the Services.
<b>BY REGISTERING FOR, USING OR OTHERWISE ACCESSING THE SERVICES, OR ANY COMPONENT THEREOF, IN ANY MANNER WHATSOEVER, YOU ARE CONSENTING TO BECOME A PARTY TO THIS AGREEMENT AND AGREEING TO BE BOUND BY AND COMPLY WITH THE TERMS AND CONDITIONS HEREIN. USE OF THE SERVICES IS CONDITIONAL UPON ACCEPTANCE OF THESE TERMS, WHICH AFFECT YOUR LEGAL RIGHTS AND OBLIGATIONS, DO NOT USE THESE SERVICES IF YOU DO NOT AGREE.</b>
<b>IF YOU ARE A PARENT OR GUARDIAN AND YOU PROVIDE CONSENT FOR YOUR CHILD TO USE THE SERVICES, YOU AGREE TO BE BOUND BY THESE TERMS OF USE IN RESPECT OF THEIR USE.</b> You accept full responsibility for any unauthorized use of the Services by minors in connection with your account.
Should you have any questions relating to Terms, please contact us at info@tos-contact.example.

<b>CHANGE OF TERMS</b>

Privaren reserves the right to change or modify these Terms at any time, so please review it frequently to be aware of Changes (as defined herein). Privaren has the right, at any time, to:

a. add, change or discontinue the Services, or any aspect or feature of the Services, including, but not limited to, content, financial terms, availability and equipment needed for access or use
b. impose, change or modify its terms and conditions applicable to your use of the Services, or any part thereof; and/or
c. to impose, change or modify the terms and conditions of these Terms (“Changes”).

Such Changes shall be effective immediately upon notice by posting the Changes on Sites or by any other method of notice we deem appropriate (including email). Privaren will, however, notify users by posting a note on our Sites of any substantial changes to these Terms.
Your continued use of the Services shall constitute your acceptance of the changed Terms. If as a result of changes or modifications made in the Terms or the Privacy Policy you are no longer agreeing to either one of them, you must stop using our Services when the changes become effective.

<b>ACCESS</b>

Subject to certain limitations as described herein, you are granted the right to access our games, text, files, images, photos, videos, sounds, musical works, works of authorship, applications, or any other materials (collectively, “Service Content”) under certain terms and conditions as set forth in this Agreement.
Some of the Services are not compatible with all mobile devices and computers. You shall be solely responsible for procuring a compatible device if you wish to use any of the Services offered by us. In order to use the Services, you must obtain access to the Internet and pay any service fees associated with such access. In addition, you must provide all equipment necessary to make such connection to the Internet and to be able to access the Service Content. Please note that download and use of software content may be subject to an additional license agreement.
Subject to your acceptance of these Terms and your compliance with them, Privaren grants you a limited, non-exclusive, non-transferable license to use and display the Services and related software (only the executable version, excluding source) and any other Service Content for, unless otherwise stated, your personal non-commercial use. You may not use such the same for any purpose other than the permitted use of the Services and related software. You further agree that you will not, and will not attempt to, copy or distribute the content of the Services to any other person unless specifically permitted by Privaren. Your license to use the Services and related software(s) is automatically revoked if you violate these Terms.
Privaren reserves the right to modify the license granted in this section and the restrictions described in these Terms, including, without limitation, by charging fees therefor and/or making certain features available that may invite you to use the Service Content in a manner not described in these Terms. However, charging fees will always be subject to your approval. Privaren may add, change, discontinue, remove or suspend any of the Service Content at any time, without notice and without liability.

<b>INFORMATION COLLECTION AND USE</b>

Certain areas and functions of the Services require registration, while other areas and functions do not. If you are under 13 you are forbidden to disclose any personal information without appropriate parental or legal guardian approval.
We respect your privacy rights and recognize the importance of protecting any information collected about you. Our Privacy Policy as amended from time to time is available at http://www.tos-contact.example/about/privacy-policy and applicable to these Terms. Privacy Policy defines how, why and to which extent Privaren and its affiliates collect and use personal and non-personal information in relation to our products and services.
By installing, accessing or using the Services, you consent to these information collection and usage terms, including (where applicable) the transfer of data into a country outside of the European Union and/or the European Economic Area or the United States of America. For further information on the processing of your data, please see our Privacy Policy.

<b>ACCOUNT SECURITY AND INFORMATION</b>

You agree to provide true, accurate, current and complete information about yourself as prompted by the service registration process (collectively “Registration Data”). You further consent and authorize us to verify your Registration Data as required for your use of and access to the Services, as applicable. Once registered for the Services, you shall receive a unique user ID and password in connection with your account. You acknowledge that the complete privacy of your data and messages transmitted while using the Service cannot be guaranteed. You are responsible for safeguarding the password that you use to access the Services and you agree not to disclose your password to any third party.
You are responsible for any activity using your account, whether or not you authorized that activity. You should immediately notify Privaren of any unauthorized use of your account. Privaren reserves the right to suspend or terminate your account at any time and for any reason.

<b>EXTERNAL SERVICES</b>

The Services may contain links to third-party websites or resources. Privaren assumes no responsibility for such third-party services and/or content in third-party services and does not endorse the related content, products, or services. Further, such third-party websites or resources may be subject to the relevant third-party service provider’s terms and conditions applicable to use of such third-party services.
You are solely responsible for your use of any such websites or resources and you agree to access external locations at your own risk. Also, if we provide you with any software under an open source license, there may be provisions in those licenses that expressly conflict with these Terms, in which case the open source provisions will apply.
You agree that Privaren shall not be held responsible or liable, directly or indirectly, for any loss or damage caused or alleged to have been caused in any way whatsoever related to any such external location and you hereby irrevocably waive any and all claims related thereto against Privaren.

<b>INTELLECTUAL PROPERTY</b>

Unless otherwise specified in writing on the Services, all materials that are part of the Services (including past, present and future versions), including, without limitation: graphics; layout; text; images; audio and/or video; designs; advertising copy; logos; domain names; trade names and marks; service marks and trade identities; any and all copyrightable material (including source and object code); the “look and feel” of the Services; the compilation, assembly and arrangement of the materials of the Services; and all other Service Content are owned, controlled or licensed by Privaren and are protected from unauthorized use, copying and dissemination by copyright, trademark, patent, publicity and other laws, rules, regulations and international treaties.
Your use of the Service Content is governed by these Terms. Copyright to third-party content appearing on the Services are the property of their respective owners. Privaren and BririZa are trademarks and service marks of Privaren or its parent or its or their affiliates. All other trademarks and service marks appearing on the Services are the property of their respective owners, including, in some instances, Privaren. All rights are reserved. Except as expressly provided in these Terms, Privaren does not grant any express or implied rights to use material proprietary to Privaren. You may not display our Services or content in frames or “in-line links” without express written permission from us.
You agree not to encumber, license, modify, publish, copy, sell, transfer, transmit or in any way exploit, any of the content of the Services (including Service Content not created by you), nor will you attempt to do so. You agree not to copy, redistribute, publish or otherwise exploit material which you download from the Services, except as expressly permitted herein, without the express prior written permission of Privaren and the owner of such Service Content (from whom you are solely responsible for obtaining permission). You further agree and acknowledge that you shall not acquire any ownership rights by downloading material from the Services.

<b>CONTENT RIGHTS</b>

<color=#80C900>Your Content</color>

Any communications or materials you transmit to Privaren as part of the Service, by an application, website, e-mail or otherwise including, without limitation, data, questions, comments, ideas, images, videos, writings, music, sounds, audiovisual effects, artwork, design elements, graphics, suggestions, concepts, biographical information, notes or chat or message postings, will be treated as non-confidential and nonproprietary. The Services may invite you to participate in blogs, message boards, online forums and other functionality and may provide you with the opportunity, to create, submit, post, display, transmit, perform, publish, distribute, broadcast, and comment on content and materials to Privaren and/or to or via the Services, including, without limitation, text, writings, compositions, notes, videos, photographs, videos, graphics, comments, suggestions or personally identifiable information or other material (collectively, excluding Service Content , “User Content”).
Except as otherwise described in the Privacy Policy you agree that your User Content will be treated as non-confidential and nonproprietary and will not be returned. You acknowledge and agree that Privaren will not have any obligation to review, monitor, display, archive, maintain, accept or exploit any User Content. Privaren does not endorse any User Content submitted to the Service by any user or other licensor, or any opinion, recommendation, or advice expressed therein, and Privaren expressly disclaims any and all liability in connection with User Content. Privaren does not permit copyright infringing activities and infringement of intellectual property rights on the Service. Privaren may delete, move, re-format, edit, alter, distort, remove or refuse to exploit User Content without notice to you or liability; provided, however, that we reserve the right to treat User Content on the Services, or on certain portions of the Services, as content stored at the direction of users for which we will not exercise editorial control except to enforce the rights of third parties and the content restrictions set forth below when violations are brought to our attention. Such User Content posted at your or other users’ direction need not, however, be maintained on the Services by us for any period of time and you will not have the right, once posted, to access, archive, maintain or otherwise use such User Content on the Services. You also agree and understand that Privaren is not obligated to use User Content and that you will not receive any additional consideration or compensation for your User Content or for any exploitation thereof.
Any rights, licenses, or permissions to User Content granted to Privaren include Privaren’s affiliates and are transferable to Privaren’s successors.

<color=#80C900>Representations and Warranties</color>

You affirm, represent, and warrant that you own or have the necessary licenses, rights, consents, and permissions to submit, publish and share the User Content you submit, including the right to grant all of the rights and licenses in these Terms without Privaren incurring any third party obligations or liability arising out of its exercise of the rights thereto granted herein by you. You shall be solely responsible for the User Content and the consequences of submitting, publishing, and sharing the User Content on the Service.

<color=#80C900>License Grant</color>

You retain all of your ownership rights in the User Content you submit and/or share with Privaren.  However, by submitting and/or sharing the User Content with Privaren, you hereby grant to Privaren a sublicensable, transferable, worldwide, and royalty-free non-exclusive license in the User Content. Privaren can use, reproduce, distribute, prepare derivative works of, display, and perform all or any portion of the User Content, in connection with the Services, and other services and products, of Privaren (and its successors and affiliates), including without limitation for promoting and redistributing part or all of the Services (and derivative works thereof) in any media formats and through any media channels.

You also grant to Privaren the right to sub-license and authorize others to exercise any of the rights granted to Privaren under these Terms; and each such third party will be entitled to benefit from the rights and licenses granted to Privaren under these Terms. Without limiting the generality of the foregoing, you authorize Privaren to publish your User Content in a searchable format that may be accessed by users of the Services and in the internet. Except as prohibited by law, you waive any rights of attribution and/or any so-called moral rights you may have in any User Content you submit, even if such User Content is altered or changed in a manner not agreeable to you.

You also hereby grant each user of the Services a non-exclusive license to access your User Content through the Services, and to use, reproduce, distribute, prepare derivative works of, display and perform such Content as permitted through the functionality of the Services and under these Terms.

The above licenses granted by you in the User Content you submit to or share with Privaren may terminate within a commercially reasonable time after you (i) remove or delete the User Content from the Services and (ii) notify Privaren of the request for termination via an email to copyrightagent@tos-contact.example.  In case of termination, derivative works that other users have made based on User Content that you submitted or shared will not normally be removed, but if you would like it to be please contact copyrightagent@tos-contact.example. 

<color=#80C900>Unsolicited Idea Submission Policy</color>

You further agree that Privaren is free to use any ideas, information, concepts, know-how or techniques contained in any User Content you submit in Services or send to the Privaren, for any purposes whatsoever, including, without limitation, developing, producing, marketing and otherwise exploiting products and/or services using such User Content, and without remuneration of any kind.

<color=#80C900>Reporting Infringements</color>

If you discover any content in the Service that you believe infringes your copyright (“Disputed Content”), please report this to Privaren, as follows:

A. You may send Privaren a written copyright infringement notification pursuant to Section 191 of the Finnish Information Society Code. Please make sure that you include the following information in your notification:
	1. your full name and contact information (address and telephone number, a valid email address, as well as your Privaren user name, if applicable);
	2. an itemization of the Disputed Content, including the Privaren URL(s) where such Disputed Content can be located;
	3. your confirmation that you have a good-faith belief that the Disputed Content which is the subject of your copyright infringement notification is illegally available;
	4. information concerning the fact that you have requested the relevant third-party content provider to remove the Disputed Content without effect, or that such third-party content provider could not be identified;
	5.your confirmation that you are the owner of the exclusive right which the Disputed Content allegedly infringes, or that you are entitled to act on behalf of the relevant third-party rights holder; and
	6.your signature (physical or electronic).

B. Your notice concerning the claimed infringement should be sent to Privaren by email to copyrightagent@tos-contact.example and/or by mail to the following address:

Privaren Oy
Samplestreet 1, FI 00000 Sampletown
Finland

C. Alternatively, if you reside in the United States and wish that your copyright infringement notification is considered as a notice pursuant to the United States Digital Millennium Copyright Act 17 U.S.C. §512(c), please make sure that you include the following information in your notification:
	1. a physical or electronic signature of a person authorized to act on behalf of the owner of an exclusive right that is allegedly infringed.
	2. identification of the copyrighted work claimed to have been infringed, or, if multiple copyrighted works at a single online site are covered by a single notification, a representative list of such works at that site;
	3. identification of the material that is claimed to be infringing or to be the subject of infringing activity and that is to be removed or access to which is to be disabled, and information reasonably sufficient to permit the service provider to locate the material;
	4. information reasonably sufficient to permit the service provider to contact the complaining party, such as an address, telephone number, and, if available, an electronic mail address at which the complaining party may be contacted;
	5. a statement that the complaining party has a good faith belief that use of the material in the manner complained of is not authorized by the copyright owner, its agent, or the law; and
	6. a statement that the information in the notification is accurate, and under penalty of perjury, that the complaining party is authorized to act on behalf of the owner of an exclusive right that is allegedly infringed.

D. Your notice concerning the claimed infringement should be sent to Privaren’s designated copyright agent by email to copyrightagent@tos-contact.example and/or by mail to the following address: 

Privaren Oy
Samplestreet 1, FI 00000 Sampletown
Finland

Privaren has no obligation to monitor or enforce your intellectual property rights to your User Content but has the right to protect and enforce its and its licensees’ licensed rights to your User Content, including, without limitation, by bringing and controlling actions in your name and on your behalf (at our cost and expense, to which you hereby consent and irrevocably appoint Privaren as your attorney-in-fact, with the power of substitution and delegations, which appointment is coupled with an interest).

<b>POLICY REGARDING USERS WHO REPEATEDLY INFRINGE COPYRIGHT</b>

Privaren will terminate the accounts of any users who repeatedly use the Services to infringe copyright.

<b>USAGE RESTRICTIONS</b>

As a user of the Services, you agree that your User Content, and your conduct on the Services will not:

a. include any offensive comments that are connected to race, national origin, gender, sexual preference or physical handicap;
b. include profanity or any obscene, indecent, pornographic, sexual or otherwise objectionable content or language;
c. violate the contractual, personal, intellectual property or other rights of any party, or promote or constitute illegal activity;

In addition, your activities on the Services and in connection with the Service Content not:

a. reveal any personal information about another individual, including another person’s address, phone number, e-mail address, credit card number or any information that may be used to track, contact or impersonate that individual
b. attempt to impersonate any other party
c. trick, defraud or mislead other users
d. engage in any commercial activities, including, without limitation, any attempt to raise money for anyone or advertise or promote a product, service, pyramid scheme or other multi-tiered marketing scheme
e. violate these Terms; or any local, state, federal or international law, rule or regulation or any other requirements or restrictions posted by Privaren on the Services
upload or transmit (or attempt to upload or to transmit) viruses, Trojan horses or other material that interferes with any party’s uninterrupted use and enjoyment of the Services, the Service Content, the User Content or modifies, impairs, disrupts, alters or interferes with the use, features, functions, operation or maintenance of the Services, the Service Content or the User Content
g. copy or adapt the object code of the Service’s software, HTML, JavaScript or other code
h. reverse engineer, decompile, reverse assemble, modify or attempt to discover any source code that the Services create to generate its web pages or any software or other products or processes accessible through the Services
i. upload or transmit (or attempt to upload or to transmit) any material that acts as a passive or active information collection or transmission mechanism
j. except as may be the result of standard search engine or Internet browser usage, use or launch any automated system, including, without limitation, any spider, robot (or “bot”), scraper or offline reader that accesses the Services or use or launch any unauthorized script
k. cover or obscure any notice, banner or advertisement on the Services;
l. disguise the source of your User Content or other information you submit to the Services; and/or interfere with or circumvent any security feature of the Services or any feature that restricts or enforces limitations on use of or access to the Services or the Service Content.

Privaren does not control or endorse the content, messages or information found in User Content portions of the Services or external sites that may be linked to or from the Services and, therefore, Privaren specifically disclaims any responsibility with regard thereto.

<b>PAYMENT POLICY</b>
You may access parts of Service(s) for free, and other services and products require payment of subscription and/or other fees. By choosing to access the paid content and making the payment you authorize us to charge your credit card or other approved payment method for all the costs and charges (including any additional payment processing fees which may be applicable) you incur by choosing to access the paid content. Fees may be based on one-time or renewing payments as more fully described in the Service. If you choose to sign up for an auto-renewable subscription you understand and authorize that your payment will automatically renew at the end of the subscription period, unless you cancel your subscription before the end of the current subscription period, and give permission for such billing transactions to take place. You are responsible for all applicable fees and charges incurred, including applicable taxes, and all subscriptions made by you or by anyone that has used your account(s), including your family members or friends. Please note that we may use a third-party payment processor to facilitate your payments. If you make a purchase through a third party application store, including but not limited to the Apple iTunes Store or Google Play Store, or through our Mac, iPhone, iPad applications your purchase will be subject to such third party’s applicable payment policy.

<color=#80C900>Payment information</color>
To access the paid-for parts of Service(s), you must provide a valid and accepted payment information. If the payment information provided by you is declined for payment of your subscription and/or other fees, you must provide us a new eligible payment information promptly or your access to the paid content may be suspended. The paid-for Service(s) begins as soon as the initial payment has been processed.

<color=#80C900>Trials</color>
When you register for paid-for parts of our Service(s), including any services and products that require payment of subscription and/or other fees, you may be eligible for a trial period without payment or at a reduced rate. This may vary depending on promotions, type of subscription and the term you select at the time of purchase. We reserve the right, in our absolute discretion, to determine your eligibility for a trial. We may require you to provide your valid payment information to start the trial. Unless you cancel your paid subscription prior to the end of the trial period, after the end of the trial period your subscription for such paid-for parts of our Service(s) will automatically continue as a paid-for subscription billed on a recurring basis until you cancel your paid-for subscription (turn off automatic renewal from your account settings or via the Apple iTunes Store or the Google Play Store). If you cancel your paid-for subscription, then your account will only have access to those parts of our Service(s) that you may access for free.

<color=#80C900>Billing & renewals</color>
Our auto-renewable subscription plans may be billed as one payment for the term (e.g. 1, 3, 6 or 12 months) or in monthly instalments charged every month for the duration of the term. The pricing and terms applicable to your subscription may vary depending on promotions, type of subscription and the term you select at the time of purchase.

All subscriptions renew automatically using the payment information you have provided for your account, and as such payment details are updated from time to time. When you purchase a subscription with automatic renewal, you acknowledge and agree that we are authorized to use the payment information for the renewal fee. If your subscription started with a promotion or trial at a reduced rate, your renewal rate may be higher than your initial rate. Auto-renewal of the subscriptions made on our site can be cancelled at any time before the renewal date from your account settings or by contacting our support. Cancelling auto-renewal of the subscriptions made on our mobile apps is bound to the terms and conditions and applicable payment policy the store operator (e.g. Apple Inc.) has set for the purchasing account.

In some cases, your payment billing dates or billing term of your subscription may change if your payment has not successfully settled on the original due date. We will inform you of the billing term change through email.

If you have registered for a paid-for subscription, you may however change your mind and receive a full refund of all monies paid within fourteen (14) days (the “Cooling-off Period”) from your subscription for such paid-for parts of our Service(s) provided that during that Cooling-off Period you have not at any time accessed our Service(s).

<color=#80C900>Pricing change</color>
Our prices may change in the future. If the pricing for your subscription does change, we will notify you, and provide you an opportunity to review those changes to your subscription. Applying those changes to your account or charging your payment details in connection with an automatic renewal is subject to your approval of the changed pricing.

<color=#80C900>Refunds</color>
Except as specifically provided otherwise, any payments are always FINAL and NON-REFUNDABLE, however, without limiting the possibility of a refund (if any) from the application store (in accordance with the relevant terms and conditions applicable to purchases from that application store).

<b>DISCLAIMER OF WARRANTIES</b>

<b>THE SERVICES AND SOFTWARE ARE PROVIDED “AS IS” AND AN “AS AVAILABLE” BASIS, AT YOUR OWN RISK, WITHOUT EXPRESS OR IMPLIED WARRANTY OR CONDITION OF ANY KIND. WE ALSO DISCLAIM ANY WARRANTIES OF MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE OR NON-INFRINGEMENT. WE MAKE NO REPRESENTATION OR WARRANTY THAT ANY MATERIAL, CONTENT, PRODUCTS OR SERVICES DISPLAYED ON OR OFFERED THROUGH THE SERVICES ARE ACCURATE, COMPLETE, APPROPRIATE, RELIABLE, OR TIMELY. WE ALSO MAKE NO REPRESENTATIONS OR WARRANTIES THAT THE SERVICES WILL MEET YOUR REQUIREMENTS AND/OR YOUR ACCESS TO AND USE OF THE SERVICES WILL BE UNINTERRUPTED OR ERROR-FREE, FREE OF VIRUSES, MALICIOUS CODE, OR OTHER HARMFUL COMPONENTS, OR OTHERWISE SECURE. SOME JURISDICTIONS DO NOT ALLOW THE EXCLUSION OF CERTAIN WARRANTIES. ACCORDINGLY, SOME OF THE ABOVE EXCLUSIONS MAY NOT APPLY TO YOU.</b>
Privaren may distribute content supplied by third parties and users of the services and may provide links to external locations operated by third parties. All communication expressed or made available by third parties whatsoever, including, without limitation, by other users, is solely made by the respective author(s) or distributor(s), and Privaren does not guarantee the accuracy, completeness or usefulness thereof, or its merchantability or fitness for any particular purpose; nor do they make any guarantee, endorsement or warranty with respect thereto.

<b>LIMITATION OF LIABILITY</b>

<b>TO THE FULLEST EXTENT PERMITTED BY LAW, THE DISCLAIMERS OF LIABILITY CONTAINED HEREIN APPLY TO ANY AND ALL DAMAGES OR INJURY WHATSOEVER CAUSED BY OR RELATED TO USE OF, OR INABILITY TO USE, THE SERVICES UNDER ANY CAUSE OR ACTION WHATSOEVER OF ANY JURISDICTION, INCLUDING, WITHOUT LIMITATION, ACTIONS FOR BREACH OF WARRANTY, BREACH OF CONTRACT OR TORT AND THAT PRIVAREN SHALL NOT BE LIABLE FOR ANY DIRECT, INDIRECT, INCIDENTAL, SPECIAL, EXEMPLARY OR CONSEQUENTIAL DAMAGES IN ANY WAY WHATSOEVER ARISING OUT OF THE USE OF, OR INABILITY TO USE, THE SERVICES. YOU FURTHER SPECIFICALLY ACKNOWLEDGE THAT PRIVAREN IS NOT LIABLE, AND YOU AGREE NOT TO SEEK TO HOLD PRIVAREN LIABLE, FOR THE CONDUCT OF THIRD PARTIES, INCLUDING OTHER USERS OF THE SERVICES AND OPERATORS OF EXTERNAL SITES, AND THAT THE RISK OF THE SERVICES AND EXTERNAL SITES AND OF INJURY FROM THE FOREGOING RESTS ENTIRELY WITH YOU. UNDER NO CIRCUMSTANCES WILL THE PRIVAREN BE LIABLE TO YOU, COLLECTIVELY, FOR MORE THAN THE AMOUNT YOU HAVE PAID TO PRIVAREN.</b>
<b>BY ACCESSING THE SERVICES, YOU UNDERSTAND THAT YOU MAY BE WAIVING RIGHTS WITH RESPECT TO CLAIMS THAT ARE AT THIS TIME UNKNOWN OR UNSUSPECTED. YOU ACKNOWLEDGE THAT THE DISCLAIMERS, LIMITATIONS AND WAIVERS OF LIABILITY CONTAINED HEREIN WILL SURVIVE ANY TERMINATION OF YOUR ACCOUNT(S) OR ANY SERVICES.</b>

<b>INDEMNIFICATION</b>

You agree to defend, indemnify and hold harmless, Privaren, its affiliates, and their respective officers, directors, employees, agents, licensors, representatives, and third party providers to the Services from and against all claims and expenses, including attorneys’ fees and costs, arising from, incurred as a result of, or in any manner related to any claim or action based upon (a) your breach of, or failure to comply with, the terms and conditions of this Agreement, (b) your use of the Services, and/or (c) the use of the Services by any other person using your IDs. You agree that the provisions in this paragraph will survive any termination of your account(s) or the Services.

<b>FORCE MAJEURE</b>

Privaren shall not be liable for any delay or failure to perform resulting from causes outside the reasonable control of Privaren, including without limitation any failure to perform hereunder due to unforeseen circumstances or cause beyond Privaren’s control such as acts of God, war, terrorism, riots, embargoes, acts of civil or military authorities, fire, floods, accidents, strikes, or shortages of transportation facilities, fuel, energy, labor or materials.

<b>TERMINATION</b>

You may terminate this Agreement by deleting your account and thereafter by ceasing to use the Services. If you have any subscription, and terminate this Agreement before the end of your such subscription, we are unable to offer any refund for any unexpired period of your subscription.
Privaren may suspend your access to the Services and/or terminate this Agreement at any time if (i) you are deemed to be a repeat infringer as described above; (ii) in any way breach any provision of these Terms or related policies or guidelines; (iii) Privaren elects at its discretion to cease providing access to the Services in the jurisdiction where you reside or from where you are attempting to access the Services, or (iv) in other reasonable circumstances as determined by Privaren at its discretion.
Upon termination for any reason, you must cease all use of the Services. Your termination for any reason shall not release you from any liabilities or obligations set forth in these Terms which (a) have expressly been stated as surviving any such termination or expiration, or (b) remain to be performed, or by their nature would be intended to be applicable following any such termination or expiration.
We also reserve the right to delete your account with no active paid subscriptions if no activity is conducted by you in relation to the account for 180 or more days. In such event, you will no longer be able to access and/or use any paid-for features associated with that account and no refund will be offered to you in relation to the same.
Privaren reserves the right to discontinue any aspect of the Services at any time.

<b>GOVERNING LAW AND DISPUTE RESOLUTION</b>

These Terms will be governed by the laws of Finland without reference to its choice of law rules. The United Nations Convention for the International Sale of Goods shall not apply. Any dispute, controversy or claim arising out of or relating to these Terms or the breach, termination or validity thereof shall be finally settled at District Court of Helsinki, Finland having the sole jurisdiction. <b>YOU AGREE THAT YOU MAY BRING CLAIMS AGAINST PRIVAREN ONLY IN YOUR INDIVIDUAL CAPACITY AND NOT AS A PLAINTIFF OR CLASS MEMBER IN ANY PURPORTED CLASS OR REPRESENTATIVE PROCEEDING.</b> If the matter cannot be resolved through negotiation, you may, as a consumer, also submit the matter to the Consumer Disputes Board (Kuluttajariitalautakunta - www.kuluttajariita.fi) for resolution. The Online Dispute Resolution website (http://ec.europa.eu/odr) is an official website managed by the European Commission dedicated to helping consumers and traders resolve their disputes out-of-court.";

    /// <summary>
    /// Entry point for a pending terms-of-service notification, and also the reopen path after
    /// Cancel. Each branch either puts the page on screen or completes the notification.
    /// </summary>
    public static void Show(DataNotification<NewsData> notification) {
        // The flag is read fresh on every call, including the re-entry from the popup's cancel
        // path, and this class never caches it. With the flag on, this branch does not touch
        // notificationsManager. A null manager therefore goes unnoticed here and first fails when
        // the user agrees. With the flag off, the else branch uses the manager at once. Example:
        // the first Show runs with the flag on and opens the page. After a Cancel, the flag reads
        // off, so the second Show marks the notification read without showing anything.
        if (FeatureToggles.TermsOfServiceScreen.IsEnabled) {
            // Instance is used on the next line, so this call has to come first. Initialize then
            // stores the notification and fills the text before the page opens.
            CreateInstance(null);
            // Initialize is private, but calling it on Instance from this static method compiles
            // because C# private access applies to the whole type, not to a single object. It runs
            // on whatever Instance refers to after CreateInstance. Show does no null check on the
            // notification: the value is stored as it is and later passed unchanged to MarkAsRead
            // or back into Show. The page opens and both analytics events fire inside Initialize,
            // so by the time Show returns on this branch the page is already open.
            Instance.Initialize(notification);
        } else {
            // With the feature off, the notice is marked handled at once, with no UI and no
            // analytics events.
            notificationsManager.MarkAsRead(notification);
        }
    }

    /// <summary>
    /// Set by Initialize and read by the popup callback, which runs after this page has been
    /// closed. The same object is handed back to Show on Cancel, so every reopen works on the same
    /// notice.
    /// </summary>
    private DataNotification<NewsData> notification;

    /// <summary>
    /// Called by the agree button. The page closes before the confirmation popup appears, so only
    /// the popup is on screen while the user decides. Cancel builds a new page rather than
    /// uncovering this one.
    /// </summary>
    public void OnAgreeClicked() {
        // The callback below reads the notification field when the popup reports a result, not at
        // the moment the button is pressed. It reaches that field through the captured reference
        // to this instance, so the value it uses is whatever Initialize last stored on this
        // object. Nothing in this class writes the field except Initialize. Because Close runs
        // before the popup is created, a Cancel that reopens through Show starts from a page that
        // is no longer shown.
        Close();
        // This name must match, character for character, the one passed to EndTimedEvent in the
        // agree branch. It is a separate name from the "Terms Of Service" event started in
        // Initialize.
        Analytics.StartTimedEvent("Terms Of Service Confirmation", null);
        // The opened event is logged on every click of the agree button, but the matching closed
        // event only on agreement. The gap between the two counts equals the number of popup
        // results that were not 0. Example: the user cancels twice and then agrees. That gives
        // three "Confirmation Menu Opened" events, three starts of the confirmation timer and a
        // single "Confirmation Menu Closed", because the two cancels log nothing here.
        Analytics.LogEvent("Terms Of Service Confirmation Menu Opened", null, false, true);
        // The check below treats index 0 as agreement, which matches the position of "Agree" in
        // this button array. Reordering the array changes which button completes the notice.
        GenericChoicePopup.Show(string.Empty, "I have read and agree to the updated Terms of Service.", new[] {"Agree", "Cancel"}, delegate(int? result) {
            // result is int?, and a null result compares unequal to 0, so a popup closed without a
            // button choice takes the cancel path. Only 0 counts as agreement.
            if (result == 0) {
                // The confirmation timing and the close event are logged only on agreement; the
                // cancel path logs neither.
                Analytics.EndTimedEvent("Terms Of Service Confirmation", null);
                // Both analytics calls run before MarkAsRead. If marking the notification fails,
                // the agreement has already been logged. After this branch nothing reopens the
                // page, so the flow ends with the page closed and the popup dismissed. Neither the
                // manager nor the notification is checked for null here. If the static manager was
                // never set while the feature was on, the exception appears only at this point,
                // after the user has agreed.
                Analytics.LogEvent("Terms Of Service Confirmation Menu Closed", null, false, true);
                // This is one of only two places that complete the notification. The other is Show
                // when the feature is off.
                notificationsManager.MarkAsRead(notification);
            } else {
                // Any result other than 0, including null, reopens the page through Show with the
                // same notification, so the notice stays pending until the user agrees. Show
                // checks the feature flag again. If the feature is switched off while the popup is
                // open, Cancel completes the notification instead of reopening the page.
                Show(notification);
            }
        }, true);
    }

    /// <summary>
    /// The notification is stored first because OnAgreeClicked reads it later. The text is built
    /// before Open so the page appears with its content in place.
    /// </summary>
    private void Initialize(DataNotification<NewsData> notification) {
        // The parameter has the same name as the field, so the explicit this is what turns this
        // line into a write to the field. Without it the line would assign the parameter to
        // itself. The field would then stay at whatever it held before, and the popup callback
        // would later pass that stale or null value to MarkAsRead and to Show. A reopen after
        // Cancel runs this again on the page set up by that Show call, with the same notification
        // passed back in.
        this.notification = notification;
        // Each '\n'-separated line becomes its own Text component. One line of TosText is one
        // paragraph on screen, and an empty line yields an empty Text that acts as spacing. For
        // example "A\n\nB" splits into "A", "" and "B": three components, with the middle one
        // blank. Split never returns an empty array, so array[0] always exists and MainText is
        // always filled. Only '\n' is a separator, so the line endings this source file is saved
        // with decide whether each piece also carries a trailing '\r' from the verbatim literal.
        string[] array = TosText.Split('\n');
        // The number of components equals the number of newline characters in TosText plus one.
        // Example: a three-line text such as "A\nB\nC" gives array.Length 3, so MainText gets "A"
        // and two clones get "B" and "C". Every component is created in this single synchronous
        // loop before Open is called. A longer literal therefore means more objects created in one
        // frame before the page can appear. An empty TosText would still give one element, which
        // leaves MainText showing an empty string and creates no clones.
        for (int i = 0; i < array.Length; i++) {
            // The first line reuses MainText. Every later line is a clone of MainText, created
            // through MainText's parent transform. The clones are made after MainText has received
            // array[0], so each clone starts with that text and has it replaced on the next line.
            // Initialize is meant to run once per created page: a second call on the same page
            // would keep MainText but add another full set of clones beside the first.
            Text text = (i == 0) ? MainText : MainText.gameObject.transform.parent.InstantiateAndPrepare<Text>(MainText);
            // Assigning text replaces what the clone started with, so no component keeps the first
            // line's text. Each component parses only its own piece, so a line that starts or ends
            // with a tag is handled on its own. A piece that still carries a trailing carriage
            // return has it written into the component along with the rest of the line. This is
            // the only property set per line; position, font and layout come entirely from how the
            // clone was created from MainText.
            text.text = array[i];
        }
        // Runs after every line has been created, so the page opens with the full text already
        // set.
        Open();
        // Started each time a page is initialized, which includes every reopen after Cancel.
        Analytics.StartTimedEvent("Terms Of Service", null);
        // Logged again on every reopen, so one notice can produce several "Menu Opened" events.
        Analytics.LogEvent("Terms Of Service Menu Opened", null, false, true);
    }
}
